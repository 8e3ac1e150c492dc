/*
 * Maps each storage protocol value one-to-one to the ProtocolType member of the same name, for
 * example StorageProtocolType.S3 to ProtocolType.S3.
 */
using jalridex.mdcs.models;

namespace jalridex.mdss.remediations.service;

internal static class ProtocolTypeConverter
{
    /// <summary>
    /// Any value outside the eight listed throws ArgumentOutOfRangeException naming protocolType.
    /// </summary>
    internal static ProtocolType Convert(StorageProtocolType protocolType)
    {
        return protocolType switch {
            StorageProtocolType.SMB  => ProtocolType.SMB,
            StorageProtocolType.NFS  => ProtocolType.NFS,
            StorageProtocolType.S3   => ProtocolType.S3,
            StorageProtocolType.FTP  => ProtocolType.FTP,
            StorageProtocolType.FMS  => ProtocolType.FMS,
            StorageProtocolType.AWS  => ProtocolType.AWS,
            StorageProtocolType.AZURE => ProtocolType.AZURE,
            StorageProtocolType.GCP  => ProtocolType.GCP,
            _                        => throw new ArgumentOutOfRangeException(nameof(protocolType))
        };
    }
}
