/*
 * Box-specific storage model. It fixes the storage type to a Box type and exposes the base
 * credentials and source through Box-typed properties that Mongo serialization ignores, so the
 * casts are reached on every read.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class BoxStorage : Storage
    {
        public override StorageType StorageType { get; set; } = new BoxStorageType();

        [BsonIgnore]
        public BoxCredentials StorageCredentials
        {
            get => (BoxCredentials)base.StorageCredentials;
            init => base.StorageCredentials = value;
        }

        [BsonIgnore]
        public BoxSource Source
        {
            get => (BoxSource)base.Source;
            init => base.Source = value;
        }

        /// <summary>
        /// The vendor check runs first, so the cast to BoxStorage is only attempted for Box
        /// storages. Two of them then count as the same when they match by client id.
        /// </summary>
        public override bool IsSameStorage(Storage storage)
        {
            return storage.StorageType.VendorType == StorageVendorType.Box &&
                   new BoxStorageEqualityComparer(BoxEqualityStrategy.ByClientId).Equals(this, (BoxStorage)storage);
        }
    }
}
