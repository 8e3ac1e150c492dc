/*
 * Resolves the display name of a user within one storage and reports the outcome in a DTO. Execute
 * loads the storage by Id and returns StorageNotFound or StorageIsNotUserCompatible when it is
 * missing or its vendor type does not support users. Otherwise it calls GetUserName, which obtains
 * a vendor-specific retriever from the factory and asks it for the name by user Id. Each outcome
 * has its own response key and English message, and Success also carries UserName.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class RetrieveUserNameFromStorageQuery : IRetrieveUserNameFromStorageQuery
    {
        private readonly IStorageProvider _storageProvider;
        private readonly IStorageUsersRetrieverFactory _storageUsersRetrieverFactory;
        private readonly string _storageId;
        private readonly string _userId;
        
        /// <summary>
        /// The constructor is internal and every argument is required. A null user or storage Id
        /// throws ArgumentNullException here, while an empty string is accepted.
        /// </summary>
        internal RetrieveUserNameFromStorageQuery(IStorageProvider storageProvider, 
            IStorageUsersRetrieverFactory storageUsersRetrieverFactory, string storageId, string userId)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _storageUsersRetrieverFactory = storageUsersRetrieverFactory ?? 
                                            throw new ArgumentNullException(nameof(storageUsersRetrieverFactory));
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
            _userId = userId ?? throw new ArgumentNullException(nameof(userId));
        }
        
        public async Task<GetStorageUserNameDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var storage = await _storageProvider.GetById(_storageId, cancellationToken)
                .ConfigureAwait(false);

            if (storage is null)
            {
                return new GetStorageUserNameDto
                {
                    Result = GetStorageUserNameDto.ResultType.StorageNotFound,
                    ResponseKey = "REST_API_MSG_RETRIEVE_USERNAME_FROM_STORAGE_FAILED_STORAGE_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve the username from storage. The storage could not be found."
                };
            }

            // Support is judged from the vendor type, not the protocol type. This check has to
            // stay ahead of GetUserName so the factory is asked only for retrievers of
            // user-capable vendors.
            if (!storage.StorageType.VendorType.DoesStorageSupportUsers())
            {
                return new GetStorageUserNameDto
                {
                    Result = GetStorageUserNameDto.ResultType.StorageIsNotUserCompatible,
                    ResponseKey = "REST_API_MSG_RETRIEVE_USERNAME_FROM_STORAGE_FAILED_STORAGE_NOT_USER_COMPATIBLE",
                    ResponseMessage = "We were unable to retrieve the username from storage. The storage is not user compatible."
                };
            }

            var getStorageUserNameDto = await GetUserName(storage, _userId, cancellationToken)
                .ConfigureAwait(false);

            return getStorageUserNameDto;
        }

        private async Task<GetStorageUserNameDto> GetUserName(Storage storage, string userId, 
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The retriever is created outside the try block, so exceptions from the factory are
            // not turned into UserNotFound.
            var storageUsersRetriever = _storageUsersRetrieverFactory.Create(storage);

            try
            {
                var userName = await storageUsersRetriever.RetrieveStorageUserNameById(userId, cancellationToken)
                    .ConfigureAwait(false);
                
                // UserName is passed through as the retriever returned it, even if null or empty.
                return new GetStorageUserNameDto
                {
                    Result = GetStorageUserNameDto.ResultType.Success,
                    ResponseKey = "REST_API_MSG_SUCCESS",
                    ResponseMessage = "Successful request",
                    UserName = userName
                };
            }
            catch (UnableToRetrieveUsersFromStorageException)
            {
                // Only UnableToRetrieveUsersFromStorageException becomes UserNotFound. Any other
                // exception from the retriever propagates to the caller instead of producing a
                // DTO.
                return new GetStorageUserNameDto
                {
                    Result = GetStorageUserNameDto.ResultType.UserNotFound,
                    ResponseKey = "REST_API_MSG_RETRIEVE_USERNAME_FROM_STORAGE_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve the username from storage. The user could not be found."
                };
            }
        }
    }
}
