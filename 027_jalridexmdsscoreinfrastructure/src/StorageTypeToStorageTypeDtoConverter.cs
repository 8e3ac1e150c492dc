namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Provides method to convert <see cref="NewStorageType"/> to <see cref="StorageTypeDto"/>
/// </summary>
public static class StorageTypeToStorageTypeDtoConverter
{
	/// <summary>
	/// Converts <see cref="NewStorageType"/> to <see cref="StorageTypeDto"/>
	/// </summary>
	/// <param name="storageType"></param>
	/// <returns>StorageTypeDto</returns>
	public static StorageTypeDto Convert(NewStorageType storageType)
	{
		// The enums are cast by their numeric value, so each DTO enum must keep the same
		// underlying numbers as its model counterpart.
		return new StorageTypeDto
		{
			Name = storageType.Name,
			CategoryType = (StorageCategoryTypeDto)storageType.CategoryType,
			ProtocolType = (StorageProtocolTypeDto)storageType.ProtocolType,
			VendorType = (StorageVendorTypeDto)storageType.VendorType
		};
	}
}
