namespace jalridex.mdcs.models;

/// <summary>
/// AwsEventBridge is the only scope and also the default.
/// </summary>
public enum ApiKeyScope
{
    AwsEventBridge
}
