/*
 * Normalizes a path for a protocol and reports success along with the resulting path.
 */
namespace jalridex.mdss.discovery;

public interface IStoragePathNormalizeService
{
    (bool success, string normalizedPath) Normalize(string path, StorageProtocolType protocolType);
}
