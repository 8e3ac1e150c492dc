using MongoDB.Driver;
using System.Collections.Generic;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// A set of commands specific to the management of storages (aside from scan only the storage)
/// </summary>
public interface IStorageProvider
{
    /// <summary>
    /// Get all storages
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>A list of storages</returns>
    Task<IEnumerable<Storage>> GetAll(CancellationToken cancellationToken = default);

    /// <summary>
    /// Provide storage count
    /// </summary>
    /// <returns></returns>
    Task<long> CountAll(CancellationToken cancellationToken = default);

    /// <summary>
    /// Get storages by storage vendor type
    /// </summary>
    /// <param name="storageVendorType"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A list of storages</returns>
    Task<IEnumerable<Storage>> GetAllByVendorType(StorageVendorType storageVendorType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get storages for core pool. If corePool argument is null, returns non-core pool storages
    /// </summary>
    /// <param name="corePool"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A list of storages</returns>
    Task<IEnumerable<Storage>> GetAllByCorePoolId(string corePool, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get storage by id
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A storage</returns>
    Task<Storage> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get storage by name
    /// </summary>
    /// <param name="storageName"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A storage</returns>
    Task<Storage> GetByName(string storageName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get storage by client id
    /// </summary>
    Task<Storage> GetByClientId(string clientId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Add storage
    /// </summary>
    /// <param name="storage"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be updated, false otherwise</returns>
    Task<bool> AddStorage(Storage storage, CancellationToken cancellationToken = default);

    /// <summary>
    /// Add scan schedule
    /// </summary>
    /// <param name="scanSchedule"></param>
    /// <param name="storageId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be updated, false otherwise</returns>
    Task<bool> AddScanSchedule(ScanSchedule scanSchedule, String storageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update storage by id
    /// </summary>
    /// <param name="storageId"></param>
    /// <param name="updateDefinition"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be updated, false otherwise</returns>
    Task<bool> Update(string storageId, UpdateDefinition<Storage> updateDefinition, CancellationToken cancellationToken = default);



    /// <summary>
    /// Update storage by scanSchedule id
    /// </summary>
    /// <param name="storageId"></param>
    /// <param name="scanScheduleId"></param>
    /// <param name="updateDefinition"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be updated, false otherwise</returns>
    Task<bool> UpdateByScanScheduleId(string storageId,string scanScheduleId, UpdateDefinition<Storage> updateDefinition, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update scanSchedule by storage id 
    /// </summary>
    /// <param name="scanSchedule"></param>
    /// <param name="storageId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be updated, false otherwise</returns>
    Task<bool> UpdateScanSchedule(ScanSchedule scanSchedule, string storageId,UpdateDefinition<Storage> updateScheduleDefinition, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get storages with new files scan enabled
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>A list of storages</returns>
    Task<IEnumerable<Storage>> GetAllWithNewFilesScanEnabled(CancellationToken cancellationToken = default);

    /// <summary>
    /// Remove storage by id
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be deleted, false otherwise</returns>
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes scans schedules from storage by storage id
    /// </summary>
    /// <param name="storageId"></param>
    /// <param name="scanScheduleIds"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be deleted, false otherwise</returns>
    Task<bool> DeleteScanSchedules(string storageId, IEnumerable<string> scanScheduleIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replace storage by id
    /// </summary>
    /// <param name="storageId"></param>
    /// <param name="replacement"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>True if item could be updated, false otherwise</returns>
    Task<bool> Replace(string storageId, Storage replacement, CancellationToken cancellationToken = default);

    Task<Storage> GetByScanScheduleId(string scanScheduleId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all storage which has been configured to use a specific file storage location
    /// as a move remediation alert location.
    /// </summary>
    /// <param name="storageId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<Storage>> GetAllWithMoveRemediationConfiguredWithStorageId(string storageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates a list of storages' scan configuration.
    /// </summary>
    /// <param name="storages"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<bool> UpdateScanConfigForMany(IEnumerable<Storage> storages, CancellationToken cancellationToken = default);

    /// <summary>
    /// Splits a generic list of Storage into lists of specified types.
    /// </summary>
    /// <param name="storages"> - The generic list of Storage to split into typed lists.</param>
    /// <returns>A tuple containing lists for the typed storages</returns>
    public (
        IEnumerable<BoxStorage> boxStorages,
        IEnumerable<AmazonS3Storage> amazonS3Storages,
        IEnumerable<S3CompatibleStorage> s3CompatibleStorages,
        IEnumerable<OneDriveStorage> oneDriveStorages,
        IEnumerable<AzureBlobStorage> azureBlobStorages,
        IEnumerable<AzureFilesStorage> azureFilesStorages,
        IEnumerable<DellIsilonStorage> dellIsilonStorages,
        IEnumerable<SmbStorage> smbStorages
        ) SplitStoragesListByType
    (List<Storage> storages);

}
