/*
 * Concrete storage types. Each overrides the base name, category, protocol and vendor, giving
 * defaults that stay settable. Properties without an initializer hold their type's default value.
 */
namespace jalridex.mdcs.models
{
    public sealed class AmazonS3StorageType : StorageType
    {
        public override string Name { get; set; } = "Amazon S3";
        public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Object;
        public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.AwsSdk;
        /// <summary>
        /// No initializer, so unlike the other types this one's vendor is the enum's default value
        /// until it is set.
        /// </summary>
        public override StorageVendorType VendorType { get; set; }
    }

    public sealed class AzureFilesStorageType : StorageType
    {
        public override string Name { get; set; } = "Azure Files";
        public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Cloud;
        public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.AzureFilesSdk;
        public override StorageVendorType VendorType { get; set; } = StorageVendorType.AzureFiles;
    }

    public sealed class DellIsilonStorageType : StorageType
    {
        public override string Name { get; set; } = "Dell Isilon";
        /// <summary>
        /// Category and protocol are left at their types' defaults, so only the name and vendor
        /// distinguish this type.
        /// </summary>
        public override StorageCategoryType CategoryType { get; set; }
        public override StorageProtocolType ProtocolType { get; set; }
        public override StorageVendorType VendorType { get; set; } = StorageVendorType.DellIsilon;
    }

    public sealed class SmbCompatibleStorageType : StorageType
    {
        public override string Name { get; set; } = "SMB Compatible";
        /// <summary>
        /// As with Dell Isilon, only the name and vendor are given values; category and protocol
        /// keep their defaults.
        /// </summary>
        public override StorageCategoryType CategoryType { get; set; }
        public override StorageProtocolType ProtocolType { get; set; }
        public override StorageVendorType VendorType { get; set; } = StorageVendorType.SmbCompatible;
    }
}
