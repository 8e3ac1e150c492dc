namespace jalridex.mdcs.models;

/// <summary>
/// Tells user API keys apart from service API keys.
/// </summary>
public enum ApiKeyType
{
    User,
    Service
}
