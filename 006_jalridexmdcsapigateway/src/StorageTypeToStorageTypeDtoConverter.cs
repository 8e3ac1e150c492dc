using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// A plain field copy with no null handling, so storageType must not be null.
    /// </summary>
    internal static class StorageTypeToStorageTypeDtoConverter
    {
        /// <summary>
        /// Generates a new StorageTypeDto object from a StorageType instance.
        /// </summary>
        /// <param name="storageType"></param>
        /// <returns>New StorageTypeDto object</returns>
        public static StorageTypeDto Convert(StorageType storageType)
        {
            return new StorageTypeDto
            {
                Name = storageType.Name,
                CategoryType = storageType.CategoryType,
                ProtocolType = storageType.ProtocolType,
                VendorType = storageType.VendorType
            };
        }
    }
}
