namespace jalridex.mdcs.models;

/// <summary>
/// AwsEventBridge is the default; Global is the scope of keys users add for themselves.
/// </summary>
public enum ApiKeyScope
{
    AwsEventBridge,
    Global
}
