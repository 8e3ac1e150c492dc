namespace jalridex.mdcs.smb.client;

/// <summary>
/// Finds the files under the storage's share path. Failures throw SmbException.
/// </summary>
public interface ISmbDiscoveryClient
{
    /// <summary>
    /// True when the share path can be listed with the storage's credentials; false when the server
    /// refuses the logon, the share or the folder. An unreachable server throws.
    /// </summary>
    Task<bool> TestShare(CancellationToken cancellationToken = default);

    /// <summary>The file at a path relative to the share root (a leading share name is dropped).</summary>
    Task<SmbFile> DiscoverSingleFile(string filePath, CancellationToken cancellationToken = default);

    /// <summary>Every file under the share path, its folders walked breadth first.</summary>
    IAsyncEnumerable<SmbFile> Discover(CancellationToken cancellationToken = default);

    /// <summary>The files under the share path created or written to at or after the date (UTC).</summary>
    IAsyncEnumerable<SmbFile> DiscoverSinceDate(DateTime startDate, CancellationToken cancellationToken = default);
}
