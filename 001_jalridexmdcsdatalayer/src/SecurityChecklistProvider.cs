/*
 * Reads, adds, updates and deletes security checklist documents in the "security_checklist"
 * collection by handing MongoDB filters and update definitions to the injected IDatabase. A
 * checklist is looked up either by its own Id or by the StorageId of the storage it belongs to,
 * and deletes offer the same two keys. Changes to score, last-update time, activation state and
 * items come from SecurityChecklistUpdateDefinitions and are applied to the checklist chosen by
 * its id. The class holds no state beyond the database reference, and each data method returns the
 * database task directly without awaiting it.
 */
using System.Threading;
using jalridex.mdcs.models;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer
{
    public sealed class SecurityChecklistProvider : ISecurityChecklistProvider
    {
        private const string CollectionName = "security_checklist";

        private readonly IDatabase _database;

        /// <summary>
        /// Rejecting a null database here makes a missing dependency fail at construction rather
        /// than at the first query.
        /// </summary>
        public SecurityChecklistProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Matches on the checklist's StorageId field, not its own Id, so a checklist can be
        /// reached from the storage it belongs to.
        /// </summary>
        public Task<SecurityChecklist> GetByStorageId(string storageId, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.GetOneByFilter<SecurityChecklist>(StorageIdFilter(storageId), CollectionName, cancellationToken: cancellationToken);

        public Task<SecurityChecklist> GetById(string securityChecklistId, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.GetOneByFilter<SecurityChecklist>(SecurityChecklistIdFilter(securityChecklistId), CollectionName, cancellationToken: cancellationToken);

        public Task<bool> Add(SecurityChecklist securityChecklist, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.InsertOne(securityChecklist, CollectionName, cancellationToken);

        public Task<bool> UpdateScore(string securityChecklistId, double newScore, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.UpdateOne<SecurityChecklist>(securityChecklistId, SecurityChecklistUpdateDefinitions.SecurityChecklistScore(newScore), CollectionName, cancellationToken);

        public Task<bool> UpdateLastUpdateTime(string securityChecklistId, DateTime lastUpdateTime, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.UpdateOne<SecurityChecklist>(securityChecklistId, SecurityChecklistUpdateDefinitions.SecurityChecklistLastUpdateTime(lastUpdateTime), CollectionName, cancellationToken);

        /// <summary>
        /// The item's Id builds an extra filter that matches only checklists whose Items contain an
        /// element with that Id. securityChecklistItem must not be null, since its Id is read
        /// before any database call is made.
        /// </summary>
        public Task<bool> UpdateItem(string securityChecklistId, SecurityChecklistItem securityChecklistItem, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.UpdateOneByFilter<SecurityChecklist>(securityChecklistId, SecurityChecklistItemIdFilter(securityChecklistItem.Id), SecurityChecklistUpdateDefinitions.SecurityChecklistItem(securityChecklistItem), CollectionName, cancellationToken);

        public Task<bool> UpdateActivationState(string securityChecklistId, bool isEnabled, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.UpdateOne<SecurityChecklist>(securityChecklistId, SecurityChecklistUpdateDefinitions.UpdateActivationState(isEnabled), CollectionName, cancellationToken);

        public Task<bool> EnableAllSecurityChecklistItems(string securityChecklistId, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.UpdateOne<SecurityChecklist>(securityChecklistId, SecurityChecklistUpdateDefinitions.EnableAllSecurityChecklistItems(), CollectionName, cancellationToken);

        /// <summary>
        /// Uses the same StorageId filter as GetByStorageId, so it removes the checklist tied to
        /// that storage rather than one chosen by checklist id.
        /// </summary>
        public Task<bool> DeleteByStorageId(string storageId, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.DeleteOne<SecurityChecklist>(StorageIdFilter(storageId), CollectionName, cancellationToken);

        public Task<bool> DeleteById(string securityChecklistId, CancellationToken cancellationToken = default(CancellationToken)) =>
            _database.DeleteOne<SecurityChecklist>(securityChecklistId, CollectionName, cancellationToken);

        private static FilterDefinition<SecurityChecklist> StorageIdFilter(string storageId) => Builders<SecurityChecklist>.Filter.Eq(item => item.StorageId, storageId);
        /// <summary>
        /// The driver turns Where with Any into an array-element match on Items, so a checklist
        /// qualifies when at least one of its items has this Id.
        /// </summary>
        private static FilterDefinition<SecurityChecklist> SecurityChecklistItemIdFilter(string securityChecklistItemId) => Builders<SecurityChecklist>.Filter.Where(securityChecklist => securityChecklist.Items.Any(item => string.Equals(item.Id, securityChecklistItemId)));
        private static FilterDefinition<SecurityChecklist> SecurityChecklistIdFilter(string securityChecklistId) => Builders<SecurityChecklist>.Filter.Eq(item => item.Id, securityChecklistId);
    }
}
