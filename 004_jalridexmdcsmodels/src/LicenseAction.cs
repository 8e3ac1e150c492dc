namespace jalridex.mdcs.models;

/// <summary>
/// License operations that get logged: online activation, offline activation and deactivation.
/// </summary>
public enum LicenseAction
{
    OnlineActivation,
    OfflineActivation,
    Deactivation
}
