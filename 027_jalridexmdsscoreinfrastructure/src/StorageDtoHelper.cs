/*
 * Turns a NewStorage into its protocol-specific StorageDto, then flags which kinds of scans are
 * running on it. CreateStorageDto first picks a constructor from a table keyed by protocol, then
 * sets the progress flags from the scans passed in. A protocol with no table entry throws
 * InvalidEnumArgumentException, reporting the protocol's numeric value.
 */
using System.ComponentModel;

namespace jalridex.mdss.core.infrastructure;

public static class StorageDtoHelper
{
    /// <summary>
    /// Maps fourteen protocols to their DTO constructors. A new protocol needs an entry here, or
    /// creation throws.
    /// </summary>
    private static readonly Dictionary<StorageProtocolType, Func<NewStorage, StorageDto>> StorageDtoConstructors = new()
    {
        { StorageProtocolType.BoxSdk, storage => new BoxStorageDto(storage) },
        { StorageProtocolType.AwsSdk, storage => new AmazonSdkStorageDto(storage) },
        { StorageProtocolType.GraphSdk, storage => new GraphStorageDto(storage) },
        { StorageProtocolType.Smb, storage => new SmbStorageDto(storage) },
        { StorageProtocolType.AzureBlobSdk, storage => new AzureBlobStorageDto(storage) },
        { StorageProtocolType.AlibabaCloudSdk, storage => new AlibabaCloudStorageDto(storage) },
        { StorageProtocolType.GoogleCloudSdk, storage => new GoogleCloudStorageDto(storage) },
        { StorageProtocolType.AzureFilesSdk, storage => new AzureFilesStorageDto(storage) },
        { StorageProtocolType.Sftp, storage => new SftpStorageDto(storage) },
        { StorageProtocolType.Nfs, storage => new NfsStorageDto(storage) },
        { StorageProtocolType.Mft, storage => new MftStorageDto(storage) },
        { StorageProtocolType.SharepointOnPrem, storage => new SharepointOnPremStorageDto(storage) },
        { StorageProtocolType.Ftp, storage => new FtpStorageDto(storage) },
        { StorageProtocolType.OracleSdk, storage => new OracleSdkStorageDto(storage) }
    };

    public static StorageDto CreateStorageDto(NewStorage storage, IEnumerable<ScanDto> scans)
    {
        var dto = CreateStorageDtoByType(storage);
        UpdateScanStatus(dto, scans);
        return dto;
    }

    private static StorageDto CreateStorageDtoByType(NewStorage storage)
    {
        if (!StorageDtoConstructors.TryGetValue(storage.StorageType.ProtocolType, out var constructor))
        {
            throw new InvalidEnumArgumentException(nameof(StorageProtocolType), (int)storage.StorageType.ProtocolType, typeof(StorageProtocolType));
        }

        return constructor(storage);
    }

    private static void UpdateScanStatus(StorageDto dto, IEnumerable<ScanDto> scans)
    {
        // Materialized once, so the sequence is enumerated a single time across the three checks.
        var scansList = scans.ToList();

        // Flags are only ever set to true here. With no scans, the DTO keeps whatever values its
        // constructor gave.
        if (scansList.Count > 0)
        {
            dto.ScansInProgress = true;
        }

        // For example, one RealTime and one Scheduled scan set all three flags, while a single
        // scan of another type sets only ScansInProgress.
        if (scansList.Exists(o => o.ScanType == ScanType.RealTime))
        {
            dto.IsRtpInProgress = true;
        }

        if (scansList.Exists(o => o.ScanType == ScanType.Scheduled))
        {
            dto.IsScheduledScanInProgress = true;
        }
    }
}
