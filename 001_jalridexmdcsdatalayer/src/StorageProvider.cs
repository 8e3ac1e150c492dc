/*
 * Persists storage configurations in the "storages" collection through the injected IDatabase. It
 * covers lookups by id, name, client id, vendor type, core pool and scan schedule, along with
 * inserts, whole or partial updates, deletes and counts. Filters are built with the driver's
 * Builders<Storage>, and several updates take an UpdateDefinition from the caller, so this class
 * picks the target document while the caller decides the change. Scan schedules live in each
 * storage's ScanConfig.ScanSchedules array and are reached by filtering on an element Id.
 * SplitStoragesListByType works only in memory, grouping an already loaded list by vendor type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Driver;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public sealed class StorageProvider : IStorageProvider
    {
        private const string StorageCollectionName = "storages";

        private readonly IDatabase _database;

        /// <summary>
        /// A null database is rejected here so the failure shows at construction rather than on the
        /// first query.
        /// </summary>
        public StorageProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        public Task<IEnumerable<Storage>> GetAll(CancellationToken cancellationToken = default(CancellationToken)) => _database.GetAll<Storage>(StorageCollectionName, cancellationToken);

        /// <summary>
        /// Matches the VendorType nested in each document's StorageType, so all storages of one
        /// vendor come back in one result.
        /// </summary>
        public Task<IEnumerable<Storage>> GetAllByVendorType(StorageVendorType storageVendorType, CancellationToken cancellationToken = default(CancellationToken)) => _database.GetAllByFilter<Storage>(StorageVendorTypeFilter(storageVendorType), StorageCollectionName, cancellationToken);

        public Task<IEnumerable<Storage>> GetAllByCorePoolId(string corePoolId, CancellationToken cancellationToken = default(CancellationToken)) => _database.GetAllByFilter<Storage>(CorePoolIdFilter(corePoolId), StorageCollectionName, cancellationToken);

        /// <summary>
        /// Compares the nested ScanConfig.CorePoolId field, so for a non-null corePoolId, documents
        /// lacking that field are not returned.
        /// </summary>
        private static FilterDefinition<Storage> CorePoolIdFilter(string corePoolId) => Builders<Storage>.Filter.Eq(storage => storage.ScanConfig.CorePoolId, corePoolId);
        private static FilterDefinition<Storage> StorageVendorTypeFilter(StorageVendorType storageVendorType) => Builders<Storage>.Filter.Eq(storage => storage.StorageType.VendorType, storageVendorType);
        public Task<Storage> GetById(string storageId, CancellationToken cancellationToken = default(CancellationToken)) => _database.GetOneByFilter<Storage>(StorageIdFilter(storageId), StorageCollectionName, cancellationToken: cancellationToken);
        private static FilterDefinition<Storage> StorageIdFilter(string storageId) => Builders<Storage>.Filter.Eq(storage => storage.Id, storageId);
        /// <summary>
        /// Names are compared under the collation from CollationHelper instead of the collection's
        /// default comparison, so which spellings count as equal depends on that collation.
        /// </summary>
        public Task<Storage> GetByName(string storageName, CancellationToken cancellationToken = default(CancellationToken)) => _database.GetOneByFilter<Storage>(StorageNameFilter(storageName), StorageCollectionName, new FindOptions<Storage> { Collation = CollationHelper.EnUsInvariantCase }, cancellationToken);
        private static FilterDefinition<Storage> StorageNameFilter(string storageName) => Builders<Storage>.Filter.Eq(storage => storage.Name, storageName);
        /// <summary>
        /// No collation is passed here, so client ids are compared under the collection's default
        /// rules, unlike in GetByName.
        /// </summary>
        public Task<Storage> GetByClientId(string clientId, CancellationToken cancellationToken = default) => _database.GetOneByFilter<Storage>(Builders<Storage>.Filter.Eq(storage => storage.ClientId, clientId), StorageCollectionName, cancellationToken: cancellationToken);
        public Task<bool> AddStorage(Storage storage, CancellationToken cancellationToken = default(CancellationToken)) => _database.InsertOne(storage, StorageCollectionName, cancellationToken);
        /// <summary>
        /// Push appends the schedule to ScanConfig.ScanSchedules of the storage with this id.
        /// Nothing here checks for an existing schedule with the same Id, so calling it twice
        /// stores two entries.
        /// </summary>
        public Task<bool> AddScanSchedule(ScanSchedule scanSchedule, string storageId, CancellationToken cancellationToken = default(CancellationToken)) => _database.UpdateOne<Storage>(storageId, Builders<Storage>.Update.Push(e => e.ScanConfig.ScanSchedules, scanSchedule), StorageCollectionName, cancellationToken);
        /// <summary>
        /// Only scanSchedule.Id is read, to build the element filter, and the actual change comes
        /// from updateScheduleDefinition. scanSchedule must not be null.
        /// </summary>
        public Task<bool> UpdateScanSchedule(ScanSchedule scanSchedule, string storageId, UpdateDefinition<Storage> updateScheduleDefinition, CancellationToken cancellationToken = default(CancellationToken)) => _database.UpdateOneByFilter(storageId, ScanScheduleIdFilter(scanSchedule.Id), updateScheduleDefinition, StorageCollectionName, cancellationToken);
        public Task<bool> Update(string storageId, UpdateDefinition<Storage> updateDefinition, CancellationToken cancellationToken = default(CancellationToken)) => _database.UpdateOne(storageId, updateDefinition, StorageCollectionName, cancellationToken);
        /// <summary>
        /// Same targeting as UpdateScanSchedule, but it takes the schedule id directly, so the
        /// caller does not need a ScanSchedule object.
        /// </summary>
        public Task<bool> UpdateByScanScheduleId(string storageId, string scanScheduleId, UpdateDefinition<Storage> updateDefinition, CancellationToken cancellationToken = default(CancellationToken)) => _database.UpdateOneByFilter(storageId, ScanScheduleIdFilter(scanScheduleId), updateDefinition, StorageCollectionName, cancellationToken);
        /// <summary>
        /// The Any predicate becomes an array-element match on ScanSchedules, so a storage
        /// qualifies when at least one of its schedules has this Id.
        /// </summary>
        private static FilterDefinition<Storage> ScanScheduleIdFilter(string scanScheduleId) => Builders<Storage>.Filter.Where(storage => storage.ScanConfig.ScanSchedules.Any(scanSchedule => scanSchedule.Id == scanScheduleId));
        /// <summary>
        /// Selects storages whose NewFilesScanConfig.IsEnabled is stored as true. Documents where
        /// the field is false or missing are left out.
        /// </summary>
        public Task<IEnumerable<Storage>> GetAllWithNewFilesScanEnabled(CancellationToken cancellationToken = default(CancellationToken)) => _database.GetAllByFilter<Storage>(Builders<Storage>.Filter.Eq(storage => storage.ScanConfig.NewFilesScanConfig.IsEnabled, true), StorageCollectionName, cancellationToken);
        public Task<bool> Delete(string id, CancellationToken cancellationToken = default(CancellationToken)) => _database.DeleteOne<Storage>(id, StorageCollectionName, cancellationToken);
        /// <summary>
        /// The empty filter adds no condition beyond storageId, so which schedules are removed is
        /// decided entirely by ScanScheduleUpdateDefinitions.DeleteScanSchedules for the given ids.
        /// </summary>
        public Task<bool> DeleteScanSchedules(string storageId, IEnumerable<string> scanScheduleIds, CancellationToken cancellationToken = default(CancellationToken)) => _database.UpdateOneByFilter(storageId, Builders<Storage>.Filter.Empty, ScanScheduleUpdateDefinitions.DeleteScanSchedules(scanScheduleIds), StorageCollectionName, cancellationToken);
        public Task<bool> Replace(string storageId, Storage replacement, CancellationToken cancellationToken = default(CancellationToken)) => _database.ReplaceOne(storageId, replacement, StorageCollectionName, cancellationToken);
        /// <summary>
        /// The empty filter matches every document, so this counts storages of all vendor types.
        /// </summary>
        public Task<long> CountAll(CancellationToken cancellationToken = default(CancellationToken)) => _database.CountByFilter<Storage>(Builders<Storage>.Filter.Empty, StorageCollectionName, cancellationToken);
        /// <summary>
        /// Unlike the update methods that filter on schedule id, this lookup applies the
        /// CollationHelper collation, so the schedule id is compared under that collation.
        /// </summary>
        public Task<Storage> GetByScanScheduleId(string scanScheduleId, CancellationToken cancellationToken = default) => _database.GetOneByFilter<Storage>(ScanScheduleIdFilter(scanScheduleId), StorageCollectionName, new FindOptions<Storage> { Collation = CollationHelper.EnUsInvariantCase }, cancellationToken);
        public Task<IEnumerable<Storage>> GetAllWithMoveRemediationConfiguredWithStorageId(string storageId, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.GetAllByFilter<Storage>(MoveRemediationConfiguredWithStorageId(storageId), StorageCollectionName, cancellationToken);
        /// <summary>
        /// Ors three equality tests on the sanitized, allowed and blocked file remediation move
        /// targets, so a storage matches if any one of them names storageId. For example, a storage
        /// that moves only blocked files to "s2" matches a query for "s2".
        /// </summary>
        private static FilterDefinition<Storage> MoveRemediationConfiguredWithStorageId(string storageId)
            => Builders<Storage>.Filter.Or(Builders<Storage>.Filter.Eq(storage => storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId, storageId), Builders<Storage>
                .Filter.Eq(storage => storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId, storageId), Builders<Storage>
                            .Filter.Eq(storage => storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId, storageId));
        /// <summary>
        /// Builds one UpdateOneModel per storage, each matching that storage's Id and setting its
        /// whole ScanConfig from the in-memory object, then sends them all in a single BulkWrite.
        /// For storages A and B the list holds two models, and no other field of either document is
        /// touched. A storage whose Id matches no document yields a model that updates nothing.
        /// </summary>
        public Task<bool> UpdateScanConfigForMany(IEnumerable<Storage> storages, CancellationToken cancellationToken = default)
        {
            var listWrites = new List<WriteModel<Storage>>();
            storages.ForEach(storage =>
                {
                    var filter = Builders<Storage>.Filter.Eq(e => e.Id, storage.Id);
                    var update = Builders<Storage>.Update.Set(e => e.ScanConfig, storage.ScanConfig);
                    listWrites.Add(new UpdateOneModel<Storage>(filter, update));
                });
            return _database.BulkWrite(listWrites, StorageCollectionName, cancellationToken);
        }
        /// <summary>
        /// Filters the list once per vendor type and casts each group to its storage class,
        /// returning eight deferred sequences. Each sequence rescans the whole list whenever it is
        /// enumerated, so later changes to storages show up in the results. Storages of any other
        /// vendor type appear in no sequence. A storage whose VendorType disagrees with its actual
        /// class throws InvalidCastException when its sequence is enumerated. For example, with
        /// [Box, SmbCompatible, Box], boxStorages yields the first and third items, smbStorages
        /// yields the second, and the rest are empty.
        /// </summary>
        public (
            IEnumerable<BoxStorage> boxStorages,
            IEnumerable<AmazonS3Storage> amazonS3Storages,
            IEnumerable<S3CompatibleStorage> s3CompatibleStorages,
            IEnumerable<OneDriveStorage> oneDriveStorages,
            IEnumerable<AzureBlobStorage> azureBlobStorages,
            IEnumerable<AzureFilesStorage> azureFilesStorages,
            IEnumerable<DellIsilonStorage> dellIsilonStorages,
            IEnumerable<SmbStorage> smbStorages)
            SplitStoragesListByType(List<Storage> storages)
        {
            var boxStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.Box).Cast<BoxStorage>();
            var amazonS3Storages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.AmazonS3).Cast<AmazonS3Storage>();
            var s3CompatibleStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.S3Compatible).Cast<S3CompatibleStorage>();
            var oneDriveStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.OneDrive).Cast<OneDriveStorage>();
            var azureBlobStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.AzureBlob).Cast<AzureBlobStorage>();
            var azureFilesStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.AzureFiles).Cast<AzureFilesStorage>();
            var dellIsilonStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.DellIsilon).Cast<DellIsilonStorage>();
            var smbStorages = storages.Where(o => o.StorageType.VendorType == StorageVendorType.SmbCompatible).Cast<SmbStorage>();
            return (boxStorages, amazonS3Storages, s3CompatibleStorages, oneDriveStorages, azureBlobStorages, azureFilesStorages, dellIsilonStorages, smbStorages);
        }
    }
}
