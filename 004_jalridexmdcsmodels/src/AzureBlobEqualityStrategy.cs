namespace jalridex.mdcs.models;

/// <summary>
/// How two blob storage settings are matched: by credentials alone, or by credentials plus
/// container.
/// </summary>
public enum AzureBlobEqualityStrategy
{
    ByCredentials,
    ByCredentialsAndContainer
}
