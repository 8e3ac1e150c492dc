using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class SmbStorageTypeValidator : IStorageTypeValidator
    {
        /// <summary>
        /// SMB checks only the protocol and vendor; any category is accepted. The vendor may be
        /// SmbCompatible or DellIsilon.
        /// </summary>
        public bool IsStorageTypeValid(StorageType storageType) =>
            storageType.ProtocolType == StorageProtocolType.Smb &&
            storageType.VendorType is
                StorageVendorType.SmbCompatible or
                StorageVendorType.DellIsilon;
    }
}
