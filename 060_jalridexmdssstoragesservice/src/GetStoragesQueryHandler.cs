/*
 * Answers storage read queries by choosing one of six operations from the request's DbQueryType.
 * The lookups by id, client id and name first deserialize the request's JSON Content into a typed
 * lookup request. Missing or unparsable content yields a generic Failure response rather than an
 * exception. Id lookups go through the cached provider, while client-id lookups, name lookups,
 * listing, counting and filtered paging read the repository directly. A single result comes back
 * as one JSON element in Content, and enumerations come back in ListContent. A query type outside
 * the six cases throws InvalidEnumArgumentException.
 */
using System.ComponentModel;
using jalridex.mdcs.common;
using MediatR;
using jalridex.mdss.core.infrastructure;
using Serilog;
using jalridex.mdss.caching;

namespace jalridex.mdss.storages.service;

internal sealed class GetStoragesQueryHandler : IRequestHandler<GetStoragesQueryRequest, GetStoragesQueryResponse>
{
    private readonly IStorageRepository _storageRepository;
    /// <summary>
    /// Used only by GetStorageById. Every other path reads the repository on each call.
    /// </summary>
    private readonly ICachedProvider<NewStorage> _storageCachedProvider;

    public GetStoragesQueryHandler(IStorageRepository storageRepository, ICachedProvider<NewStorage> storageCachedProvider)
    {
        _storageRepository = storageRepository;
        _storageCachedProvider = storageCachedProvider;
    }

    public async Task<GetStoragesQueryResponse> Handle(GetStoragesQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Each branch awaits its operation. An undefined enum value throws instead of returning a
        // failure response, so callers must handle the exception.
        return request.DbQueryType switch
        {
            DbQueryType.GetById => await HandleGetById(request, cancellationToken),
            DbQueryType.EnumerateAll => await EnumerateStorages(cancellationToken),
            DbQueryType.CountAll => await CountStorages(cancellationToken),
            DbQueryType.EnumerateWithFilters => await EnumerateStoragesWithFilters(request, cancellationToken),
            DbQueryType.GetByClientId => await HandleGetByClientId(request, cancellationToken),
            DbQueryType.GetByName => await HandleGetByName(request, cancellationToken),
            _ => throw new InvalidEnumArgumentException(nameof(request.DbQueryType), (int)request.DbQueryType, typeof(DbQueryType))
        };
    }

    private async Task<GetStoragesQueryResponse> HandleGetById(GetStoragesQueryRequest request, CancellationToken cancellationToken)
    {
        // Content is optional on the request, so its absence is reported as the generic error
        // instead of being dereferenced.
        if (!request.Content.HasValue)
        {
            return GetStorageDbQueryErrorResponse();
        }

        // If the parser returns null, the caller also gets the generic error response.
        var getStorageById = JsonParser<GetStorageByIdRequest>.Deserialize(request.Content.Value);
        if (getStorageById == null)
        {
            return GetStorageDbQueryErrorResponse();
        }

        return await GetStorageById(getStorageById.StorageId, cancellationToken);
    }

    /// <summary>
    /// Follows the same guard order as HandleGetById, reading a ClientId instead of a StorageId.
    /// </summary>
    private async Task<GetStoragesQueryResponse> HandleGetByClientId(GetStoragesQueryRequest request, CancellationToken cancellationToken)
    {
        if (!request.Content.HasValue)
        {
            return GetStorageDbQueryErrorResponse();
        }

        var getStorageByClientId = JsonParser<GetStorageByClientIdRequest>.Deserialize(request.Content.Value);
        if (getStorageByClientId == null)
        {
            return GetStorageDbQueryErrorResponse();
        }

        return await GetStorageByClientId(getStorageByClientId.ClientId, cancellationToken);
    }

    /// <summary>
    /// Follows the same guard order as HandleGetById, reading a Name from the parsed content.
    /// </summary>
    private async Task<GetStoragesQueryResponse> HandleGetByName(GetStoragesQueryRequest request, CancellationToken cancellationToken)
    {
        if (!request.Content.HasValue)
        {
            return GetStorageDbQueryErrorResponse();
        }

        var getStorageByName = JsonParser<GetStorageByNameRequest>.Deserialize(request.Content.Value);
        if (getStorageByName == null)
        {
            return GetStorageDbQueryErrorResponse();
        }

        return await GetStorageByName(getStorageByName.Name, cancellationToken);
    }

    /// <summary>
    /// This generic error uses ResultType.Failure, while the not-found responses below use
    /// ResultType.Failed. A caller that tests for only one of them will miss the other.
    /// </summary>
    private static GetStoragesQueryResponse GetStorageDbQueryErrorResponse()
    {
        return new GetStoragesQueryResponse
        {
            Result = GetStoragesQueryResponse.ResultType.Failure,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error has occurred"
        };
    }

    private async Task<GetStoragesQueryResponse> GetStorageById(string storageId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A null from the cached provider is treated as not found. Whether the repository is hit
        // depends on the provider's cache state.
        var dto = await _storageCachedProvider.GetById(storageId, cancellationToken);

        if (dto == null)
        {
            return new GetStoragesQueryResponse
            {
                Result = GetStoragesQueryResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_GET_STORAGE_BY_ID_FAILED_STORAGE_NOT_FOUND",
                ResponseMessage = "Failed to retrieve a storage using the provided storage ID. Storage could not be found"
            };
        }

        // The DTO becomes a single JSON element in Content, and ListContent stays null.
        return new GetStoragesQueryResponse
        {
            Result = GetStoragesQueryResponse.ResultType.Success,
            Content = JsonParser<NewStorage>.SerializeToElement(dto)
        };
    }

    private async Task<GetStoragesQueryResponse> EnumerateStorages(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var sqlModels = await _storageRepository.GetAll(cancellationToken);
        // Select is deferred, so ToDto runs only when the sequence is enumerated during
        // serialization. A conversion error would surface there.
        var dtos = sqlModels.Select(o => o.ToDto());

        return new GetStoragesQueryResponse
        {
            Result = GetStoragesQueryResponse.ResultType.Success,
            ListContent = JsonParser<NewStorage>.SerializeCollection(dtos)
        };
    }

    private async Task<GetStoragesQueryResponse> CountStorages(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The count is wrapped in CountResult so it returns as a JSON object in Content, not as a
        // bare number.
        var count = await _storageRepository.CountAll(cancellationToken);

        return new GetStoragesQueryResponse
        {
            Result = GetStoragesQueryResponse.ResultType.Success,
            Content = JsonParser<CountResult>.SerializeToElement(new CountResult { Count = count })
        };
    }

    private async Task<GetStoragesQueryResponse> EnumerateStoragesWithFilters(GetStoragesQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This builds the same Failure key and message as GetStorageDbQueryErrorResponse, but
        // inline. Only the deserialization failure below writes a log entry.
        if (!request.Content.HasValue)
        {
            return new GetStoragesQueryResponse
            {
                Result = GetStoragesQueryResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error has occurred"
            };
        }

        var getStorageByFiltersRequest = JsonParser<GetStorageByFiltersRequest>.Deserialize(request.Content.Value);
        if (getStorageByFiltersRequest == null)
        {
            Log.Error("Failed to deserialize the storage enumeration filters");
            return new GetStoragesQueryResponse
            {
                Result = GetStoragesQueryResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error has occurred"
            };
        }

        // Copies paging, sort order, the three custom filters and the allowed ids into the
        // repository's filter type. The parsed request must include a CustomStorageFilter, because
        // its members are read without a null check.
        var storageEnumerationFilter = new StorageEnumerationFilter
        {
            StartIndex = getStorageByFiltersRequest.StartIndex,
            Count = getStorageByFiltersRequest.Count,
            SortingOrder = getStorageByFiltersRequest.SortingOrder,
            CustomStorageFilter = new CustomStorageFilter
            {
                SearchFilter = getStorageByFiltersRequest.CustomStorageFilter.SearchFilter,
                StatusFilter = getStorageByFiltersRequest.CustomStorageFilter.StatusFilter,
                TypeFilter = getStorageByFiltersRequest.CustomStorageFilter.TypeFilter
            },
            AllowedStorageIds = getStorageByFiltersRequest.AllowedStorageIds
        };
        // Paging, filtering and sorting are all applied by the repository. This method only maps
        // the rows it returns to DTOs.
        var sqlModels = await _storageRepository.GetAllPagedFilteredAndSorted(storageEnumerationFilter, cancellationToken);
        var dtos = sqlModels.Select(o => o.ToDto());

        return new GetStoragesQueryResponse
        {
            Result = GetStoragesQueryResponse.ResultType.Success,
            ListContent = JsonParser<NewStorage>.SerializeCollection(dtos)
        };
    }

    private async Task<GetStoragesQueryResponse> GetStorageByClientId(string clientId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Unlike the id lookup, this reads the repository directly rather than the cached
        // provider.
        var storageSql = await _storageRepository.GetByClientId(clientId, cancellationToken);
        if (storageSql != null)
        {
            var getStorageByClientIdResponse = new GetStoragesQueryResponse()
            {
                Result = GetStoragesQueryResponse.ResultType.Success,
                Content = JsonParser<NewStorage>.SerializeToElement(storageSql.ToDto())
            };
            return getStorageByClientIdResponse;
        }
        // A not-found result uses Failed with a client-id-specific key, unlike the generic Failure
        // used for bad input.
        var getStorageByClientIdFailedResponse = new GetStoragesQueryResponse()
        {
            Result = GetStoragesQueryResponse.ResultType.Failed,
            ResponseKey = "REST_API_MSG_GET_STORAGE_BY_CLIENT_ID_FAILED_STORAGE_NOT_FOUND",
            ResponseMessage = "Failed to retrieve a storage using the provided storage client ID. Storage could not be found"
        };
        return getStorageByClientIdFailedResponse;
    }

    private async Task<GetStoragesQueryResponse> GetStorageByName(string name, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Looks up by name straight from the repository. Null gives the name-specific Failed
        // response below.
        var storageSql = await _storageRepository.GetByName(name, cancellationToken);
        if (storageSql != null)
        {
            var getStorageByNameResponse = new GetStoragesQueryResponse()
            {
                Result = GetStoragesQueryResponse.ResultType.Success,
                Content = JsonParser<NewStorage>.SerializeToElement(storageSql.ToDto())
            };
            return getStorageByNameResponse;
        }
        var getStorageByNameFailedResponse = new GetStoragesQueryResponse()
        {
            Result = GetStoragesQueryResponse.ResultType.Failed,
            ResponseKey = "REST_API_MSG_GET_STORAGE_BY_NAME_FAILED_STORAGE_NOT_FOUND",
            ResponseMessage = "Failed to retrieve a storage using the provided storage name. Storage could not be found"
        };
        return getStorageByNameFailedResponse;
    }
}
