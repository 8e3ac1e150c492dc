/*
 * Lists the users of one stored storage connection that match a filter string. The steps match the
 * location listing: load the storage by id, build a users retriever for that storage, then fetch
 * and convert. Each failure is returned as its own result type with a response key and message:
 * storage not found, user listing not available for this storage, or an error while requesting
 * users. Only those two retrieval exception types are caught; others propagate.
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

internal sealed class EnumerateStorageUsersQuery : IEnumerateStorageUsersQuery
{
    private readonly IStorageProvider _storageProvider;
    private readonly IStorageUsersRetrieverFactory _storageUsersRetrieveFactory;
    private readonly string _storageId;
    private readonly string _filter;

    /// <summary>
    /// Any null argument throws ArgumentNullException naming it. The factory parameter comes first
    /// but is assigned last, which does not change behaviour.
    /// </summary>
    public EnumerateStorageUsersQuery(IStorageUsersRetrieverFactory storageUsersRetrieverFactory,
        IStorageProvider storageProvider, string storageId, string filter)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        _filter = filter ?? throw new ArgumentNullException(nameof(filter));
        _storageUsersRetrieveFactory = storageUsersRetrieverFactory ??
                                       throw new ArgumentNullException(nameof(storageUsersRetrieverFactory));
    }

    public async Task<EnumerateStorageUsersDto> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null lookup result means no storage has this id. That is reported as NotFound rather
        // than thrown.
        var storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);
        if (storage == null)
        {
            return new EnumerateStorageUsersDto
            {
                Result = EnumerateStorageUsersDto.ResultType.NotFound,
                ResponseMessage = "We were unable to find this storage. Please make sure a valid connection exists",
                ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_USERS_FAILED_STORAGE_NOT_FOUND"
            };
        }

        IEnumerable<StorageUserDto> users;
        try
        {
            // A retriever is built on each execution from the loaded storage object. Factory
            // failures of the two handled types are caught the same way as fetch failures.
            var storageUsersRetriever = _storageUsersRetrieveFactory.Create(storage);
            var storageUsers = await storageUsersRetriever.RetrieveStorageUsers(_filter, cancellationToken)
                .ConfigureAwait(false);
            users = StorageUserToStorageUserDtoConverter.Convert(storageUsers);
        }
        catch (UsersNotAvailableForStorageException ex)
        {
            ServiceLogger.LogException(LoggerName.RestApi, ex);
            return new EnumerateStorageUsersDto
            {
                Result = EnumerateStorageUsersDto.ResultType.UsersNotAvailableForStorage,
                ResponseMessage = "Retrieving users for this storage is not available",
                ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_USERS_FAILED_USER_RETRIEVING_NOT_AVAILABLE"
            };
        }
        catch (UnableToRetrieveUsersFromStorageException ex)
        {
            // Here user retrieval is supported for the storage but the request itself failed, so
            // it maps to ErrorRequestingStorageUsers and is logged before returning.
            ServiceLogger.LogException(LoggerName.RestApi, ex);
            return new EnumerateStorageUsersDto
            {
                Result = EnumerateStorageUsersDto.ResultType.ErrorRequestingStorageUsers,
                ResponseMessage = "Users from storage cannot be retrieved",
                ResponseKey = "REST_API_MSG_REQUEST_STORAGE_USERS_FAILED"
            };
        }

        return new EnumerateStorageUsersDto { Entries = users, Result = EnumerateStorageUsersDto.ResultType.Success };
    }
}
