/*
 * Resolves the display name of a location inside one storage and returns a DTO whose Result says
 * how far it got. Execute loads the storage by Id and rejects it if it is missing or if its vendor
 * type does not support locations. Only then does it hand off to GetLocationName, which builds a
 * vendor-specific retriever from the factory and asks it for the name. Each outcome
 * (StorageNotFound, StorageIsNotLocationCompatible, LocationNotFound, Success) carries its own
 * response key and English message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class RetrieveLocationNameFromStorageQuery : IRetrieveLocationNameFromStorageQuery
    {
        private readonly IStorageProvider _storageProvider;
        private readonly IStorageLocationsRetrieverFactory _storageLocationsRetrieverFactory;
        private readonly string _storageId;
        private readonly string _locationId;
        
        /// <summary>
        /// The constructor is internal and all four arguments are required. A null Id throws here,
        /// while an empty one reaches the provider and the retriever unchanged.
        /// </summary>
        internal RetrieveLocationNameFromStorageQuery(IStorageProvider storageProvider, 
            IStorageLocationsRetrieverFactory storageLocationsRetrieverFactory, string storageId, string locationId)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _storageLocationsRetrieverFactory = storageLocationsRetrieverFactory ?? 
                                                throw new ArgumentNullException(nameof(storageLocationsRetrieverFactory));
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
            _locationId = locationId ?? throw new ArgumentNullException(nameof(locationId));
        }
        
        public async Task<GetStorageLocationNameDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The token is passed on so the lookup itself can be cancelled.
            var storage = await _storageProvider.GetById(_storageId, cancellationToken)
                .ConfigureAwait(false);

            if (storage is null)
            {
                return new GetStorageLocationNameDto
                {
                    Result = GetStorageLocationNameDto.ResultType.StorageNotFound,
                    ResponseKey = "REST_API_MSG_RETRIEVE_LOCATION_NAME_FROM_STORAGE_FAILED_STORAGE_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve the location from storage. The storage could not be found."
                };
            }

            // This check comes before the factory is used, so the factory is asked for a retriever
            // only for vendors that support locations.
            if (!storage.StorageType.VendorType.DoesStorageSupportLocation())
            {
                return new GetStorageLocationNameDto
                {
                    Result = GetStorageLocationNameDto.ResultType.StorageIsNotLocationCompatible,
                    ResponseKey = "REST_API_MSG_RETRIEVE_LOCATION_NAME_FROM_STORAGE_FAILED_STORAGE_NOT_LOCATION_COMPATIBLE",
                    ResponseMessage = "We were unable to retrieve the location from storage. The storage is not location compatible."
                };
            }

            var getStorageLocationNameDto = await GetLocationName(storage, _locationId, cancellationToken)
                .ConfigureAwait(false);

            return getStorageLocationNameDto;
        }
        
        private async Task<GetStorageLocationNameDto> GetLocationName(Storage storage, string locationId, 
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The retriever is created outside the try, so a failure in Create propagates instead
            // of becoming LocationNotFound.
            var storageLocationsRetriever = _storageLocationsRetrieverFactory.Create(storage);

            try
            {
                var locationName = await storageLocationsRetriever.RetrieveStorageLocationNameById(locationId, cancellationToken)
                    .ConfigureAwait(false);
                
                // Success returns whatever name the retriever gave, with no check for null or
                // empty.
                return new GetStorageLocationNameDto
                {
                    Result = GetStorageLocationNameDto.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request",
                    LocationName = locationName
                };
            }
            catch (UnableToRetrieveLocationsFromStorageException)
            {
                // Only UnableToRetrieveLocationsFromStorageException is mapped to
                // LocationNotFound. Any other exception from the retriever, including
                // cancellation, propagates to the caller.
                return new GetStorageLocationNameDto
                {
                    Result = GetStorageLocationNameDto.ResultType.LocationNotFound,
                    ResponseKey = "REST_API_MSG_RETRIEVE_LOCATION_NAME_FROM_STORAGE_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve the location from storage. The location could not be found."
                };
            }
        }
    }
}
