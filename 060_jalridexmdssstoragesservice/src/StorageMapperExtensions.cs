/*
 * Converts storage records between the flat database shape and the NewStorage DTO, whose type and
 * status fields sit in nested objects. It also builds the StorageMessage from either form. ToDto
 * and ToEntity mirror each other field for field, except that only ToDto copies LastUpdated, and
 * the DTO's WorkflowId maps to the entity's DefaultWorkflowId. The message forms carry enum values
 * as integers and leave out client ID, tenant ID and last-updated time.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    public static class StorageMapperExtensions
    {
        internal static NewStorage? ToDto(this StorageSql storage)
        {
            if (storage != null)
            {
                // Flat type columns are grouped into NewStorageType and status columns into
                // NewStorageStatus. ToEntity and the DTO message builder read them back from these
                // nested objects.
                return new NewStorage
                {
                    Id = storage.Id,
                    Name = storage.Name,
                    GroupId = storage.GroupId,
                    AccountId = storage.AccountId,
                    ClientId = storage.ClientId,
                    Source = storage.Source,
                    StorageFunctionality = storage.StorageFunctionality,
                    StorageType = new NewStorageType
                    {
                        Name = storage.TypeName,
                        CategoryType = storage.CategoryType,
                        ProtocolType = storage.ProtocolType,
                        VendorType = storage.VendorType
                    },
                    StorageStatus = new NewStorageStatus
                    {
                        StatusType = storage.Status,
                        Message = storage.StatusMessage
                    },
                    WorkflowId = storage.DefaultWorkflowId,
                    LastUpdated = storage.LastUpdated,
                    TenantId = storage.TenantId,
                };
            }

            return null;
        }

        /// <summary>
        /// For callers that know the record exists. A null record still yields null; the operator
        /// only silences the nullable warning.
        /// </summary>
        internal static NewStorage ToDtoNonNull(this StorageSql storage)
        {
            return storage.ToDto()!;
        }

        internal static IEnumerable<NewStorage> ToDto(this IEnumerable<StorageSql> storages)
        {
            if (storages == null) return null!;
            // Maps lazily when enumerated; null input returns null despite the non-null return
            // type.
            return storages.Select(s => s.ToDto()!);
        }

        /// <summary>
        /// There are no null checks, so storage, its StorageType and its StorageStatus must all be
        /// set. LastUpdated is not copied and is left as StorageSql initialises it.
        /// </summary>
        internal static StorageSql ToEntity(this NewStorage storage)
        {
            return new StorageSql
            {
                Id = storage.Id,
                ClientId = storage.ClientId,
                Name = storage.Name,
                GroupId = storage.GroupId,
                AccountId = storage.AccountId,
                Source = storage.Source,
                StorageFunctionality = storage.StorageFunctionality,
                TypeName = storage.StorageType.Name,
                CategoryType = storage.StorageType.CategoryType,
                ProtocolType = storage.StorageType.ProtocolType,
                VendorType = storage.StorageType.VendorType,
                Status = storage.StorageStatus.StatusType,
                StatusMessage = storage.StorageStatus.Message,
                DefaultWorkflowId = storage.WorkflowId,
                TenantId = storage.TenantId,
            };
        }

        internal static StorageMessage ToStorageMessage(this StorageSql storageSql)
        {
            // Enum fields are passed as integers to StorageType and StorageStatus. This overload
            // and the NewStorage one below must stay in step so both sources yield the same
            // message.
            return new StorageMessage
            {
                Id = storageSql.Id,
                Name = storageSql.Name,
                Source = storageSql.Source,
                StorageFunctionality = storageSql.StorageFunctionality,
                StorageType = new StorageType(storageSql.TypeName, (int)storageSql.CategoryType, (int)storageSql.ProtocolType, (int)storageSql.VendorType),
                StorageStatus = new StorageStatus()
                { StatusType = (int)storageSql.Status, Message = storageSql.StatusMessage },
                AccountId = storageSql.AccountId,
                GroupId = storageSql.GroupId,
                WorkflowId = storageSql.DefaultWorkflowId
            };
        }

        /// <summary>
        /// Builds the same message shape from the DTO, reading type and status from its nested
        /// objects and WorkflowId in place of DefaultWorkflowId.
        /// </summary>
        internal static StorageMessage ToStorageMessage(this NewStorage storage)
        {
            return new StorageMessage
            {
                Id = storage.Id,
                Name = storage.Name,
                Source = storage.Source,
                StorageFunctionality = storage.StorageFunctionality,
                StorageType = new StorageType(storage.StorageType.Name, (int)storage.StorageType.CategoryType, (int)storage.StorageType.ProtocolType, (int)storage.StorageType.VendorType),
                StorageStatus = new StorageStatus()
                { StatusType = (int)storage.StorageStatus.StatusType, Message = storage.StorageStatus.Message },
                AccountId = storage.AccountId,
                GroupId = storage.GroupId,
                WorkflowId = storage.WorkflowId
            };
        }
    }
}
