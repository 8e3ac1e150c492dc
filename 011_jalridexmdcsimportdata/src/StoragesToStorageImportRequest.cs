/*
 * Turns a sequence of base Storage records into import requests for one storage provider, with one
 * static method per provider. Each method walks the input through the ForEach extension and casts
 * every element to the provider's concrete storage class. It builds a request that copies Id,
 * Name, ScanConfig and ClientId, and maps credentials, source and storage type onto the provider's
 * prefixed properties. The methods share no state, and all nine follow the same pattern, so a
 * caller must pick the method that matches the concrete type of every element it passes in.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using System.Collections.Generic;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Stateless converter: no fields, so its methods can be called in any order and from any
    /// thread without affecting one another.
    /// </summary>
    public static class StoragesToStorageImportRequest
    {
        /// <summary>
        /// Builds one SmbStorageImportRequest per input element, in the order ForEach visits them.
        /// The results go into a List that is filled before returning, so every cast and copy
        /// happens during this call and not later while the caller enumerates. For example, three
        /// SmbStorage inputs give a list of three requests whose Id values match the inputs one to
        /// one. An empty input returns an empty list.
        /// </summary>
        public static IEnumerable<SmbStorageImportRequest> CreateSmbStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<SmbStorageImportRequest> smbStorageImportRequests = new List<SmbStorageImportRequest>();

            // The lambda declares its parameter as Storage, so the input's static element type
            // must be Storage or something that converts to it.
            enumerableStorages.ForEach((Storage o) =>
            {
                // A direct cast, not "as": an element that is not an SmbStorage throws
                // InvalidCastException. A null element passes the cast but throws
                // NullReferenceException when its properties are read below. In either case the
                // exception leaves the method, and the partly filled list is never returned.
                var storage = (SmbStorage)o;

                // The storage type is converted with an explicit cast. If StorageType is an enum,
                // C# keeps its underlying number and does not check that the number names a
                // defined SmbCompatibleStorageType member.
                var smbStorageImportRequest = new SmbStorageImportRequest
                {
                    SmbCredentials = storage.StorageCredentials,
                    SmbSource = storage.Source,
                    SmbCompatibleStorageType = (SmbCompatibleStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                smbStorageImportRequests.Add(smbStorageImportRequest);
            });

            // Callers get the list typed as IEnumerable, so they can enumerate it any number of
            // times without redoing the conversion.
            return smbStorageImportRequests;
        }

        /// <summary>
        /// Same conversion as CreateSmbStorages, but for DellIsilonStorage elements, filling the
        /// DellIsilon-prefixed credential, source and type properties.
        /// </summary>
        public static IEnumerable<DellIsilonStorageImportRequest> CreateDellIsilonStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<DellIsilonStorageImportRequest> dellIsilonStorageImportRequests = new List<DellIsilonStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                // Any element of a different storage subclass stops the whole batch with
                // InvalidCastException, so mixed lists must be split by type before calling.
                var storage = (DellIsilonStorage)o;

                var dellIsilonStorageImportRequest = new DellIsilonStorageImportRequest
                {
                    DellIsilonCredentials = storage.StorageCredentials,
                    DellIsilonSource = storage.Source,
                    DellIsilonStorageType = (DellIsilonStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                dellIsilonStorageImportRequests.Add(dellIsilonStorageImportRequest);
            });

            return dellIsilonStorageImportRequests;
        }

        /// <summary>
        /// Converts AzureFilesStorage elements. The four shared fields (Id, Name, ScanConfig,
        /// ClientId) are copied unchanged, so requests can be matched back to their source storages
        /// by Id.
        /// </summary>
        public static IEnumerable<AzureFilesStorageImportRequest> CreateAzureFilesStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<AzureFilesStorageImportRequest> azureFilesStorageImportRequests = new List<AzureFilesStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (AzureFilesStorage)o;

                var azureFilesStorageImportRequest = new AzureFilesStorageImportRequest
                {
                    AzureFilesCredentials = storage.StorageCredentials,
                    AzureFilesSource = storage.Source,
                    AzureFilesStorageType = (AzureFilesStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                azureFilesStorageImportRequests.Add(azureFilesStorageImportRequest);
            });

            return azureFilesStorageImportRequests;
        }
        /// <summary>
        /// Converts AzureBlobStorage elements into AzureBlobStorageImportRequest objects. Only the
        /// names of the prefixed properties differ from the other methods.
        /// </summary>
        public static IEnumerable<AzureBlobStorageImportRequest> CreateAzureBlobStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<AzureBlobStorageImportRequest> azureBlobStorageImportRequests = new List<AzureBlobStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (AzureBlobStorage)o;

                var azureBlobStorageImportRequest = new AzureBlobStorageImportRequest
                {
                    AzureBlobCredentials = storage.StorageCredentials,
                    AzureBlobSource = storage.Source,
                    AzureBlobStorageType = (AzureBlobStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                azureBlobStorageImportRequests.Add(azureBlobStorageImportRequest);
            });

            return azureBlobStorageImportRequests;
        }
        /// <summary>
        /// Converts OneDriveStorage elements. The result keeps input order and length: n inputs
        /// give n requests, or an exception and no result.
        /// </summary>
        public static IEnumerable<OneDriveStorageImportRequest> CreateOneDriveStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<OneDriveStorageImportRequest> oneDriveStoragesImportedRequests = new List<OneDriveStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (OneDriveStorage)o;

                var oneDriveStorageImportRequest = new OneDriveStorageImportRequest
                {
                    OneDriveCredentials = storage.StorageCredentials,
                    OneDriveSource = storage.Source,
                    OneDriveStorageType = (OneDriveStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                oneDriveStoragesImportedRequests.Add(oneDriveStorageImportRequest);
            });

            return oneDriveStoragesImportedRequests;
        }
        /// <summary>
        /// Converts AmazonS3Storage elements. The storage type goes through the same unchecked
        /// explicit cast, here into AmazonS3StorageType.
        /// </summary>
        public static IEnumerable<AmazonS3StorageImportRequest> CreateAmazonS3Storages(IEnumerable<Storage> enumerableStorages)
        {
            List<AmazonS3StorageImportRequest> amazonS3StoragesImportedRequests = new List<AmazonS3StorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (AmazonS3Storage)o;

                var amazonS3StorageImportRequest = new AmazonS3StorageImportRequest
                {
                    AmazonS3Credentials = storage.StorageCredentials,
                    AmazonS3Source = storage.Source,
                    AmazonS3StorageType = (AmazonS3StorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                amazonS3StoragesImportedRequests.Add(amazonS3StorageImportRequest);
            });

            return amazonS3StoragesImportedRequests;
        }

        /// <summary>
        /// Converts S3CompatibleStorage elements into S3CompatibleStorageImportRequest objects. It
        /// is kept apart from CreateAmazonS3Storages because it needs a different cast and
        /// different target properties.
        /// </summary>
        public static IEnumerable<S3CompatibleStorageImportRequest> CreateS3CompatibleStorages(IEnumerable<Storage> enumerableStorages)
        {
            // Despite the variable name, this list holds only S3CompatibleStorageImportRequest
            // items.
            List<S3CompatibleStorageImportRequest> amazonS3StoragesImportedRequests = new List<S3CompatibleStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (S3CompatibleStorage)o;

                var amazonS3StorageImportRequest = new S3CompatibleStorageImportRequest
                {
                    S3CompatibleCredentials = storage.StorageCredentials,
                    S3CompatibleSource = storage.Source,
                    S3CompatibleStorageType = (S3CompatibleStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                amazonS3StoragesImportedRequests.Add(amazonS3StorageImportRequest);
            });

            return amazonS3StoragesImportedRequests;
        }
        /// <summary>
        /// Converts BoxStorage elements. Credentials and source are assigned straight from the
        /// storage's StorageCredentials and Source properties.
        /// </summary>
        public static IEnumerable<BoxStorageImportRequest> CreateBoxStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<BoxStorageImportRequest> boxStoragesImportRequests = new List<BoxStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (BoxStorage)o;

                var boxStorageImportRequest = new BoxStorageImportRequest
                {
                    BoxCredentials = storage.StorageCredentials,
                    BoxSource = storage.Source,
                    BoxStorageType = (BoxStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                boxStoragesImportRequests.Add(boxStorageImportRequest);
            });

            return boxStoragesImportRequests;
        }

        /// <summary>
        /// Converts AlibabaCloudStorage elements, using the same per-element cast and copy as the
        /// other methods.
        /// </summary>
        public static IEnumerable<AlibabaCloudStorageImportRequest> CreateAlibabaCloudStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<AlibabaCloudStorageImportRequest> alibabaCloudStorageImportRequests = new List<AlibabaCloudStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (AlibabaCloudStorage)o;

                var alibabaCloudStorageImportRequest = new AlibabaCloudStorageImportRequest
                {
                    AlibabaCloudCredentials = storage.StorageCredentials,
                    AlibabaCloudSource = storage.Source,
                    AlibabaCloudStorageType = (AlibabaCloudStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                alibabaCloudStorageImportRequests.Add(alibabaCloudStorageImportRequest);
            });

            return alibabaCloudStorageImportRequests;
        }

        /// <summary>
        /// Converts GoogleCloudStorage elements. As elsewhere, a wrong subtype or a null element
        /// anywhere in the input makes the call throw instead of skipping that element.
        /// </summary>
        public static IEnumerable<GoogleCloudStorageImportRequest> CreateGoogleCloudStorages(IEnumerable<Storage> enumerableStorages)
        {
            List<GoogleCloudStorageImportRequest> googleCloudStorageImportRequests = new List<GoogleCloudStorageImportRequest>();

            enumerableStorages.ForEach((Storage o) =>
            {
                var storage = (GoogleCloudStorage)o;

                var googleCloudStorageImportRequest = new GoogleCloudStorageImportRequest
                {
                    GoogleCloudCredentials = storage.StorageCredentials,
                    GoogleCloudSource = storage.Source,
                    GoogleCloudStorageType = (GoogleCloudStorageType)storage.StorageType,

                    Id = storage.Id,
                    Name = storage.Name,
                    ScanConfig = storage.ScanConfig,
                    ClientId = storage.ClientId
                };

                googleCloudStorageImportRequests.Add(googleCloudStorageImportRequest);
            });

            // Returns the filled list, which is always non-null, even when no elements were
            // visited.
            return googleCloudStorageImportRequests;
        }
    }
}
