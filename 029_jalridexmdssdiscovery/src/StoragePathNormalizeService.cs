/*
 * Normalizes folder paths per protocol through a static table of functions. Normalize fails,
 * returning the input unchanged, for blank paths and for protocols with no entry, such as every
 * member from GitHubSdk on.
 */
namespace jalridex.mdss.discovery;

public class StoragePathNormalizeService : IStoragePathNormalizeService
{
    /// <summary>
    /// Box, Graph, MFT and SharePoint paths only lose trailing slashes, so a/b// becomes a/b.
    /// </summary>
    private static readonly Dictionary<StorageProtocolType, Func<string, string>> _normalizationStrategies = new()
    {
        [StorageProtocolType.BoxSdk] = path => path.TrimEnd('/'),
        [StorageProtocolType.GraphSdk] = path => path.TrimEnd('/'),
        [StorageProtocolType.Mft] = path => path.TrimEnd('/'),
        [StorageProtocolType.SharepointOnPrem] = path => path.TrimEnd('/'),

        [StorageProtocolType.AwsSdk] = NormalizeCloudSlash,
        [StorageProtocolType.AzureBlobSdk] = NormalizeCloudSlash,
        [StorageProtocolType.AlibabaCloudSdk] = NormalizeCloudSlash,
        [StorageProtocolType.GoogleCloudSdk] = NormalizeCloudSlash,
        [StorageProtocolType.AzureFilesSdk] = NormalizeCloudSlash,
        [StorageProtocolType.OracleSdk] = NormalizeCloudSlash,
        
        [StorageProtocolType.Sftp] = EnsureEndsWithSlash,
        [StorageProtocolType.Nfs] = EnsureEndsWithSlash,
        [StorageProtocolType.Ftp] = EnsureEndsWithSlash,
        
        [StorageProtocolType.Smb] = EnsureEndsWithBackslash,
    };

    public (bool success, string normalizedPath) Normalize(string path, StorageProtocolType protocolType)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return (false, path);
        }

        if (!_normalizationStrategies.TryGetValue(protocolType, out var normalizationStrategy))
        {
            return (false, path);
        }

        return (true, normalizationStrategy(path));
    }

    private static string NormalizeCloudSlash(string folder)
    {
        // Leaves no leading slash and exactly one trailing slash: /a/b// becomes a/b/, and a lone
        // / stays /.
        return folder.Trim('/') + '/';
    }

    private static string EnsureEndsWithSlash(string folder)
    {
        // Only appends, so a leading slash and doubled trailing slashes remain: a// stays a//.
        return !folder.EndsWith('/') ? folder + '/' : folder;
    }

    private static string EnsureEndsWithBackslash(string folder)
    {
        // Strips both slash kinds from both ends, then adds one backslash: /x\y/ becomes x\y\.
        return folder.Trim('/', '\\') + '\\';
    }
}
