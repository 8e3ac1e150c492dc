/*
 * Lists the locations available in one stored storage connection, narrowed by a filter string. It
 * loads the storage by id, asks the retriever factory for a retriever suited to that storage,
 * fetches the locations and converts them to DTOs. A missing storage and each of the two known
 * retrieval exceptions become distinct result types with a response key and message, so callers
 * branch on Result rather than catching. Any other exception propagates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway;

internal sealed class EnumerateStorageLocationsQuery : IEnumerateStorageLocationsQuery
{
    private readonly IStorageProvider _storageProvider;
    private readonly IStorageLocationsRetrieverFactory _storageLocationsRetrieverFactory;
    private readonly string _storageId;
    private readonly string _filter;

    /// <summary>
    /// All four arguments are required. The filter must be non-null, but an empty string is
    /// accepted and passed unchanged to the retriever.
    /// </summary>
    public EnumerateStorageLocationsQuery(IStorageLocationsRetrieverFactory storageLocationsRetrieverFactory,
        IStorageProvider storageProvider, string storageId, string filter)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        _filter = filter ?? throw new ArgumentNullException(nameof(filter));
        _storageLocationsRetrieverFactory = storageLocationsRetrieverFactory ??
                                            throw new ArgumentNullException(nameof(storageLocationsRetrieverFactory));
    }

    public async Task<EnumerateStorageLocationsDto> Execute(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once up front. After that, cancellation depends on the token
        // passed to the awaited calls.
        cancellationToken.ThrowIfCancellationRequested();

        var storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);
        if (storage == null)
        {
            return new EnumerateStorageLocationsDto
            {
                Result = EnumerateStorageLocationsDto.ResultType.NotFound,
                ResponseMessage = "We were unable to find this storage. Please make sure a valid connection exists",
                ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_LOCATIONS_FAILED_STORAGE_NOT_FOUND"
            };
        }

        IEnumerable<StorageLocationDto> locations;
        try
        {
            // Creating the retriever sits inside the try, so the factory throwing either handled
            // exception is reported the same way as a failed fetch.
            var storageLocationsRetriever = _storageLocationsRetrieverFactory.Create(storage);
            var storageLocations =
                await storageLocationsRetriever.RetrieveStorageLocations(_filter, cancellationToken)
                    .ConfigureAwait(false);
            locations = StorageLocationToStorageLocationDtoConverter.Convert(storageLocations);
        }
        catch (LocationsNotAvailableForStorageException ex)
        {
            // The exception is logged before returning because it is swallowed here, and the
            // caller only sees the result code and message.
            ServiceLogger.LogException(LoggerName.RestApi, ex);
            return new EnumerateStorageLocationsDto
            {
                Result = EnumerateStorageLocationsDto.ResultType.LocationsNotAvailableForStorage,
                ResponseMessage = "Retrieving locations for this storage is not available",
                ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_LOCATIONS_FAILED_LOCATION_RETRIEVING_NOT_AVAILABLE"
            };
        }
        catch (UnableToRetrieveLocationsFromStorageException ex)
        {
            // This case differs from the one above: retrieval is supported for this storage, but
            // the request itself failed, so it maps to ErrorRequestingStorageLocations.
            ServiceLogger.LogException(LoggerName.RestApi, ex);
            return new EnumerateStorageLocationsDto
            {
                Result = EnumerateStorageLocationsDto.ResultType.ErrorRequestingStorageLocations,
                ResponseMessage = "Locations from storage cannot be retrieved",
                ResponseKey = "REST_API_MSG_REQUEST_STORAGE_LOCATIONS_FAILED"
            };
        }

        return new EnumerateStorageLocationsDto
        {
            Entries = locations, Result = EnumerateStorageLocationsDto.ResultType.Success
        };
    }
}
