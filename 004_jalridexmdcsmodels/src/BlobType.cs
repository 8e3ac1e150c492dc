namespace jalridex.mdcs.models;

/// <summary>
/// The three blob kinds a blob storage can hold: block, page and append.
/// </summary>
public enum BlobType
{
    Block,
    Page,
    Append
}
