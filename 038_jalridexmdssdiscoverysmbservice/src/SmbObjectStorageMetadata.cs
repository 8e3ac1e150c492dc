namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// What is kept of an SMB object for later: the folder it lies in.
/// </summary>
internal sealed class SmbObjectStorageMetadata(string parentPath)
{
    public string ParentPath { get; set; } = parentPath;
}
