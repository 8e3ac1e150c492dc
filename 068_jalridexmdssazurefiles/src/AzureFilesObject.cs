namespace jalridex.mdss.azurefiles;

/// <summary>
/// A file found in an Azure Files share; <see cref="Path"/> is its path from the share root.
/// </summary>
public sealed class AzureFilesObject(string name, string path, string eTag, long size, DateTime createdOn, DateTime lastModified)
{
    public string Name { get; } = name;
    public string Path { get; } = path;
    public string ETag { get; } = eTag;
    public long Size { get; } = size;
    public DateTime CreatedOn { get; } = createdOn;
    public DateTime LastModified { get; } = lastModified;
}
