/*
 * Checks a OneDrive storage configuration and finds files in it through Microsoft Graph request
 * factories, reporting the outcome as result objects that carry a result type, a localization key
 * and a message. TestIfStorageIsValid runs three checks in a fixed order: app permissions, then
 * the configured group if one is set, then that some user exists. It translates Graph service
 * error codes into localized failure keys. Files are found either by path, where users or groups
 * are listed and each one's drives are searched from the root until the first hit, or by drive and
 * item ids, where the drive's owner decides whether the owning user or group is fetched. Every
 * call shares the injected credentials and source, which are fixed for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using Storage = jalridex.mdcs.models.Storage;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Implements both the general storage check and the OneDrive file lookups against one set of
    /// credentials.
    /// </summary>
    internal sealed class OneDriveValidator : IStorageValidator, IOneDriveValidator
    {
        /// <summary>
        /// Compared with an entity's OdataType in FindFileInDrive to choose how the owner is built;
        /// a type matching neither constant gives a null owner.
        /// </summary>
        private const string MicrosoftGraphUser = "microsoft.graph.user";
        private const string MicrosoftGraphGroup = "microsoft.graph.group";

        /// <summary>
        /// Service error codes, all lowercase, because CreateTestStorageErrorResponse lowercases
        /// the incoming code before the switch; an uppercase letter here would stop that case from
        /// ever matching.
        /// </summary>
        private const string AuthorizationRequestDenied = "authorization_requestdenied";
        private const string GeneralException = "generalexception";
        /// <summary>
        /// Key looked up in a drive owner's AdditionalData to tell that the drive belongs to a
        /// group rather than a user.
        /// </summary>
        private const string Group = "group";

        private const string InvalidClient = "invalid_client";
        private const string InvalidRequest = "invalid_request";
        private const string UnauthorizedRequest = "unauthorized_client";

        /// <summary>
        /// Only its Group value is read here; a null or whitespace Group skips the group check in
        /// TestIfStorageIsValid.
        /// </summary>
        private readonly OneDriveSource _storageSource;

        private readonly StorageCredentials _storageCredentials;
        private readonly IGroupsRequestsFactory _groupsRequestsFactory;
        private readonly IUsersRequestsFactory _usersRequestsFactory;
        private readonly IDriveRequestsFactory _driveRequestsFactory;
        private readonly IDriveItemsRequestsFactory _driveItemsRequestsFactory;
        private readonly IGraphServiceClientFactory _graphServiceClientFactory;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException at
        /// construction, so later methods use the fields without null checks.
        /// </summary>
        public OneDriveValidator(IDriveItemsRequestsFactory driveItemsRequestsFactory,
            IDriveRequestsFactory driveRequestsFactory,
            IGroupsRequestsFactory groupsRequestsFactory,
            IUsersRequestsFactory usersRequestsFactory,
            IGraphServiceClientFactory graphServiceClientFactory,
            StorageCredentials storageCredentials, OneDriveSource storageSource)
        {
            _storageCredentials = storageCredentials ?? throw new ArgumentNullException(nameof(storageCredentials));
            _storageSource = storageSource ?? throw new ArgumentNullException(nameof(storageSource));
            _groupsRequestsFactory = groupsRequestsFactory ?? throw new ArgumentNullException(nameof(groupsRequestsFactory));
            _usersRequestsFactory = usersRequestsFactory ?? throw new ArgumentNullException(nameof(usersRequestsFactory));
            _driveRequestsFactory = driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
            _driveItemsRequestsFactory = driveItemsRequestsFactory ?? throw new ArgumentNullException(nameof(driveItemsRequestsFactory));
            _graphServiceClientFactory = graphServiceClientFactory ?? throw new ArgumentNullException(nameof(graphServiceClientFactory));
        }

        /// <summary>
        /// Returns at the first failed check, so a permissions failure means no group or user query
        /// is sent. Only MicrosoftGraphStorageException is turned into a result; any other
        /// exception propagates to the caller.
        /// </summary>
        public async Task<StorageValidationResult> TestIfStorageIsValid(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A false result returns the not-enough-permissions key at once.
                var hasRequiredPermissions = await _graphServiceClientFactory.ValidateStoragePermissions(_storageCredentials, cancellationToken).ConfigureAwait(false);

                if (!hasRequiredPermissions)
                {
                    return TestStorageFailedResponse(
                        UiLocalizationKey.TestStorage.FailedNotEnoughPermissions, 
                        UiLocalizationMessage.TestStorage.FailedNotEnoughPermissions);
                }

                // The group name acts as a filter; zero matches fail with the group-not-found key,
                // while the message is the generic failure text.
                if (!string.IsNullOrWhiteSpace(_storageSource.Group))
                {
                    var groups = await _groupsRequestsFactory.GetGroupsByFilter(_storageCredentials, _storageSource.Group)
                        .Execute(cancellationToken)
                        .ConfigureAwait(false);

                    if (!groups.Any())
                    {
                        return TestStorageFailedResponse(
                            UiLocalizationKey.TestStorage.FailedGroupNotFound, 
                            UiLocalizationMessage.TestStorage.Failed);
                    }
                }

                // Any returned user counts as a pass; an empty sequence fails with the no-user
                // key.
                var users = await _usersRequestsFactory.CheckIfUsersExists(_storageCredentials, "id").Execute(cancellationToken)
                    .ConfigureAwait(false);

                if (!users.Any())
                {
                    return TestStorageFailedResponse(
                        UiLocalizationKey.TestStorage.FailedNoUser, 
                        UiLocalizationMessage.TestStorage.Failed);
                }
               
                return new StorageValidationResult
                {
                    Result = StorageValidationResult.ResultType.Success
                };
            }
            catch (MicrosoftGraphStorageException microsoftGraphStorageException)
            {
                // Service errors from any of the three checks end up here and become a
                // FailedToTestStorage result instead of an exception.
                return CreateTestStorageErrorResponse(microsoftGraphStorageException);
            }
        }

        /// <summary>
        /// Logs the service error code and message, then picks a localization key by the lowercased
        /// code. For example, a code of "Invalid_Client" becomes "invalid_client", matches
        /// InvalidClient and returns the invalid-credentials key and message; a code not listed
        /// falls to the default, generic error key.
        /// </summary>
        private static StorageValidationResult CreateTestStorageErrorResponse(MicrosoftGraphStorageException exception)
        {
            var serviceErrorCode = MicrosoftGraphStorageException.GetServiceErrorCode(exception);

            ServiceLogger.LogError(LoggerName.Rest, $"Unable to test storage. Error code: {serviceErrorCode}. Error message: {exception.Message}");

            switch(serviceErrorCode.ToLowerInvariant())
            {
                case InvalidClient:
                    return TestStorageFailedResponse(
                        UiLocalizationKey.TestStorage.FailedInvalidCredentials, 
                        UiLocalizationMessage.TestStorage.FailedInvalidCredentials);
                case AuthorizationRequestDenied:
                    return TestStorageFailedResponse(
                        UiLocalizationKey.TestStorage.FailedAuthorizationRequestDenied, 
                        UiLocalizationMessage.TestStorage.FailedAuthorizationRequestDenied);
                case InvalidRequest:
                    return TestStorageFailedResponse(UiLocalizationKey.TestStorage.FailedInvalidTenantId, 
                        UiLocalizationMessage.TestStorage.FailedOneDriveInvalidTenantId);
                case UnauthorizedRequest:
                    return TestStorageFailedResponse(
                        UiLocalizationKey.TestStorage.FailedInvalidClientId, 
                        UiLocalizationMessage.TestStorage.FailedOneDriveInvalidClientId);
                case GeneralException:
                    return TestStorageFailedResponse(UiLocalizationKey.TestStorage.FailedGeneralException, UiLocalizationMessage.TestStorage.FailedGeneralException);
                default:
                    return TestStorageFailedResponse("REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred");
            }
        }

        /// <summary>
        /// Shared builder for every storage-test failure; the result type is always
        /// FailedToTestStorage and only the key and message vary.
        /// </summary>
        private static StorageValidationResult TestStorageFailedResponse(string responseKey, string responseMessage)
        {
            return new StorageValidationResult
            {
                Result = StorageValidationResult.ResultType.FailedToTestStorage,
                ResponseKey = responseKey,
                ResponseMessage = responseMessage
            };
        }

        /// <summary>
        /// With no principal name every user is listed, otherwise only matches for that name. Users
        /// are searched in the order returned, each one's drives fetched and searched, and the
        /// first Success is returned at once, so later users are never queried. If nothing is
        /// found, including when no user is returned, the specific per-drive outcome is dropped and
        /// a FailedToTestIfFileExists result with the invalid-path key is returned.
        /// </summary>
        public async Task<OneDriveFileValidationResult> TestIfFileExistsByUsers(string filePath, string userPrincipalName = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var users = userPrincipalName.IsNullOrWhiteSpace()
                ? await _usersRequestsFactory.GetUsers(_storageCredentials).Execute(cancellationToken).ConfigureAwait(false)
                : await _usersRequestsFactory.GetUsersByPrincipalName(_storageCredentials, userPrincipalName)
                    .Execute(cancellationToken)
                    .ConfigureAwait(false);

                foreach (var user in users)
            {
                var drives = await _driveRequestsFactory.GetUserDrives(user.Id, _storageCredentials)
                    .Execute(cancellationToken)
                    .ConfigureAwait(false);

                var fileValidationResult = await OneDriveFileValidationResult(filePath, drives, user, cancellationToken).ConfigureAwait(false);

                if (fileValidationResult.Result == StorageValidationResult.ResultType.Success)
                {
                    return fileValidationResult;
                }
            }

            return new OneDriveFileValidationResult
            {
                Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
                ResponseMessage = "The specified path does not represent a valid file"
            };
        }

        /// <summary>
        /// Same search as TestIfFileExistsByUsers, but over groups and their drives: all groups
        /// when no name is given, otherwise those matching the name as a filter. The first
        /// successful drive search wins; otherwise the generic invalid-path failure is returned.
        /// </summary>
        public async Task<OneDriveFileValidationResult> TestIfFileExistsByGroups(string filePath, string groupName = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var groups = groupName.IsNullOrWhiteSpace()
                ? await _groupsRequestsFactory.GetGroups(_storageCredentials).Execute(cancellationToken).ConfigureAwait(false)
                : await _groupsRequestsFactory.GetGroupsByFilter(_storageCredentials, groupName)
                    .Execute(cancellationToken)
                    .ConfigureAwait(false);

            foreach (var group in groups)
            {
                var drives = await _driveRequestsFactory.GetGroupDrives(group.Id, _storageCredentials)
                    .Execute(cancellationToken)
                    .ConfigureAwait(false);

                var fileValidationResult = await OneDriveFileValidationResult(filePath, drives, group, cancellationToken).ConfigureAwait(false);

                if (fileValidationResult.Result == StorageValidationResult.ResultType.Success)
                {
                    return fileValidationResult;
                }
            }

            return new OneDriveFileValidationResult
            {
                Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
                ResponseMessage = "The specified path does not represent a valid file"
            };
        }

        /// <summary>
        /// Starts from FailedFileNotFound so an empty drive list still yields a failure. Drives are
        /// searched in order and the loop stops at the first Success; when none succeeds, the last
        /// drive's result is returned. For example, with drives A and B where A misses and B holds
        /// the file, B's Success result is returned.
        /// </summary>
        private async Task<OneDriveFileValidationResult> OneDriveFileValidationResult(string filePath, IEnumerable<Drive> drives, Entity entity, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var validationResult = new OneDriveFileValidationResult
            {
                Result = StorageValidationResult.ResultType.FailedFileNotFound
            };

            foreach (var drive in drives)
            {
                // Checked again on each drive because each search is a separate remote call.
                cancellationToken.ThrowIfCancellationRequested();

                validationResult = await FindFileInDrive(filePath, drive, entity, cancellationToken).ConfigureAwait(false);

                if (validationResult.Result == StorageValidationResult.ResultType.Success)
                {
                    break;
                }
            }
            return validationResult;
        }

        /// <summary>
        /// Looks up the drive first and fails with the drive-not-found key if it is null, then the
        /// item, failing with the invalid-path key if it is null. The owner then decides how the
        /// result is completed. A StorageDrivesRequestException is logged and ends in the generic
        /// invalid-path failure. Other exceptions propagate, including ProcessFilePathException
        /// from the group path.
        /// </summary>
        public async Task<OneDriveFileValidationResult> TestIfFileExistsByIds(string driveId, string fileId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var drive = await _driveRequestsFactory.GetDriveOwner(driveId, _storageCredentials)
                    .Execute(cancellationToken)
                    .ConfigureAwait(false);

                if (drive == null)
                {
                    return new OneDriveFileValidationResult
                                {
                                Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                                ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_DRIVE_NOT_FOUND",
                                ResponseMessage = "The specified drive does not exist"
                                };
                }

                var file = await _driveItemsRequestsFactory.GetFileByDriveAndItemId(driveId, fileId, _storageCredentials)
                    .Execute(cancellationToken)
                    .ConfigureAwait(false);

                if (file == null)
                {
                    return new OneDriveFileValidationResult
                                {
                                    Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                                    ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
                                    ResponseMessage = "The specified path does not represent a valid file"
                                };
                }

                // A user owner is checked before the group entry, so an owner carrying both is
                // treated as the user's drive.
                if (drive.Owner.User != null)
                {
                    return await GetUserOneDriveFileValidationResult(drive, file, cancellationToken).ConfigureAwait(false);
                }

                if (drive.Owner.AdditionalData.ContainsKey(Group))
                {
                    return await GetGroupOneDriveFileValidationResult(drive, file, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (StorageDrivesRequestException storageDrivesRequestException)
            {
                ServiceLogger.LogError(LoggerName.Rest, $"Unable to test file. Error: {storageDrivesRequestException.Message}");
            }

            // Reached after a logged StorageDrivesRequestException, or when the owner has neither
            // a user nor a group entry.
            return new OneDriveFileValidationResult
                    {
                        Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                        ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
                        ResponseMessage = "The specified path does not represent a valid file"
                    };
        }

        /// <summary>
        /// Reads the owner's group entry from AdditionalData, converts it to an Entity only to get
        /// its Id, then fetches the group by that Id. A missing or null entry throws
        /// ProcessFilePathException instead of returning a result; a group lookup that returns null
        /// gives a null owner and therefore a failure result.
        /// </summary>
        private async Task<OneDriveFileValidationResult> GetGroupOneDriveFileValidationResult(Drive drive, DriveItem file,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            drive.Owner.AdditionalData.TryGetValue(Group, out var group);

            var groupEntity = ((JObject)group)?.ToObject<Microsoft.Graph.Models.Entity>();

            if (groupEntity == null)
            {
                throw new ProcessFilePathException(
                    ProcessFileDto.GetProcessFileDtoFailedFileNotFound(file.Id, "Entity not found", "Owner cannot be converted to a user or a group"));
            }

            var entityFound = await _groupsRequestsFactory.GetGroupById(groupEntity.Id, _storageCredentials)
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            var owner = entityFound?.ToOneDriveOwner();

            return GetOneDriveFileValidationResult(drive, file, owner, groupEntity.Id);
        }

        /// <summary>
        /// Fetches the owning user by the Id on the drive owner; a null lookup result leaves the
        /// owner null, which GetOneDriveFileValidationResult turns into a failure that logs this
        /// Id.
        /// </summary>
        private async Task<OneDriveFileValidationResult> GetUserOneDriveFileValidationResult(
            Drive drive, 
            DriveItem file, 
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var entityFound = await _usersRequestsFactory.GetUserById(drive.Owner.User.Id, _storageCredentials)
                .Execute(cancellationToken)
                .ConfigureAwait(false);

            var owner = entityFound?.ToOneDriveOwner();
            
            return GetOneDriveFileValidationResult(drive, file, owner, drive.Owner.User.Id);
        }

        /// <summary>
        /// Resolves filePath from the root of the given drive. A null item gives FailedFileNotFound
        /// with the invalid-path key, a result type the callers treat like any other non-success.
        /// When the item exists the result is Success even if the owner cannot be built, in which
        /// case Owner is null.
        /// </summary>
        private async Task<OneDriveFileValidationResult> FindFileInDrive(string filePath, Entity drive, Entity entity, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var entitySearched = await _driveItemsRequestsFactory.GetFileFromRoot(drive.Id, filePath, _storageCredentials)
                .Execute(cancellationToken)
                .ConfigureAwait(false);
            if (entitySearched == null)
            {
                return new OneDriveFileValidationResult
                {
                    Result = StorageValidationResult.ResultType.FailedFileNotFound,
                    ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
                    ResponseMessage = "The specified path does not represent a valid file"
                };
            }

            var owner = entity.OdataType switch
            {
                MicrosoftGraphUser => (entity as Microsoft.Graph.Models.User).ToOneDriveOwner(),
                MicrosoftGraphGroup => (entity as Microsoft.Graph.Models.Group).ToOneDriveOwner(),
                _ => null
            };

            return new OneDriveFileValidationResult
            {
                File = entitySearched,
                DriveId = drive.Id,
                Owner = owner,
                Result = StorageValidationResult.ResultType.Success
            };
        }

        /// <summary>
        /// A null owner is logged with the given entity Id and reported as a failure, even though
        /// the file was found; otherwise the result carries the file, drive id and owner as
        /// Success.
        /// </summary>
        private static OneDriveFileValidationResult GetOneDriveFileValidationResult(Entity drive, DriveItem file, OneDriveOwner owner, string entityId)
        {
            if (owner == null)
            {
                ServiceLogger.LogError(LoggerName.Rest, $"Entity not found: {entityId}");

                return new OneDriveFileValidationResult
                       {
                           Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                           ResponseKey = "REST_API_MSG_TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID",
                           ResponseMessage = "The specified path does not represent a valid file"
                       };

            }

            return new OneDriveFileValidationResult
            {
                File = file,
                DriveId = drive.Id,
                Owner = owner,
                Result = StorageValidationResult.ResultType.Success
            };
        }
    }
}
