/*
 * Tests a configured Box storage, or looks up a single file in it, and returns a result object
 * instead of throwing; only cancellation escapes. Each method first checks the token and then
 * builds what it needs from the storage. The storage test goes through whichever validator the
 * factory picks from the source's group and user names, and the factory's error helper turns its
 * failures into results. The file lookups open an admin client from the storage credentials and
 * derive a per-user client from it, so each lookup sees only what that user can see. Both lookups
 * end in the shared Found, NotFound and Failed helpers, so every path yields the same result
 * shape.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Checks a Box storage through the validator its source calls for, and finds single files by
    /// path (as the named user or the group's members) or by file and user ids.
    /// </summary>
    internal sealed class BoxValidator : IStorageValidator, IBoxValidator
    {
        private readonly IBoxValidatorFactory _boxValidatorFactory;
        private readonly IBoxClientFactory _boxClientFactory;
        private readonly IBoxRequestsFactory _boxRequestsFactory;
        private readonly BoxStorage _boxStorage;

        /// <summary>
        /// All four dependencies are required. A null one throws ArgumentNullException here rather
        /// than on first use.
        /// </summary>
        public BoxValidator(IBoxValidatorFactory boxValidatorFactory, IBoxClientFactory boxClientFactory,
            IBoxRequestsFactory boxRequestsFactory, BoxStorage boxStorage)
        {
            _boxValidatorFactory = boxValidatorFactory ?? throw new ArgumentNullException(nameof(boxValidatorFactory));
            _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
            _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
            _boxStorage = boxStorage ?? throw new ArgumentNullException(nameof(boxStorage));
        }

        public async Task<StorageValidationResult> TestIfStorageIsValid(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before any client or validator is created. Cancellation that
            // happens later comes out of the awaited calls.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // With no Source both names are null, and the factory then falls back to the
                // enterprise-wide validator.
                return await _boxValidatorFactory.CreateBoxValidator(_boxStorage, _boxStorage.Source?.GroupName, _boxStorage.Source?.UserName)
                    .ValidateBox(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The filter keeps OperationCanceledException out, so cancellation still reaches
                // the caller. Every other failure becomes the helper's FailedToTestStorage result.
                return _boxValidatorFactory.CreateBoxValidatorErrorHelper().HandleValidatorError(e);
            }
        }

        public async Task<BoxFileValidationResult> TestIfFileExistsByPath(string filePath, string username, string groupName,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var adminClient = await _boxClientFactory.CreateAdminClient(_boxStorage.StorageCredentials, cancellationToken).ConfigureAwait(false);
                // Which candidate users come back depends on the validator the factory picks from
                // username and groupName. A non-blank username takes precedence over the group.
                var users = await _boxValidatorFactory.CreateBoxValidator(_boxStorage, groupName, username)
                    .GetUsers(adminClient, cancellationToken).ConfigureAwait(false);
                var boxItemsRequests = _boxRequestsFactory.CreateBoxItemsRequests();

                // The path is looked up in each candidate user's own view; the first user who has it wins.
                foreach (var user in (users ?? Enumerable.Empty<BoxUser>()).Where(u => string.IsNullOrWhiteSpace(username) ||
                             string.Equals(u.Name, username, StringComparison.Ordinal) || string.Equals(u.Login, username, StringComparison.Ordinal)))
                {
                    // A blank username accepts every returned user. Otherwise a user passes only
                    // when its Name or Login equals the username exactly, case-sensitively, so
                    // "Alice" does not match "alice". A null user list counts as empty.
                    var userClient = await _boxClientFactory.CreateUserClient(user.Id, adminClient, cancellationToken).ConfigureAwait(false);
                    // Only a BoxFile counts. A null result or another item type at the path moves
                    // the search on to the next user.
                    if (await boxItemsRequests.SearchForFile(filePath, _boxStorage, userClient, cancellationToken).ConfigureAwait(false) is BoxFile file)
                    {
                        return Found(file, user);
                    }
                }

                // Reached when no user was returned or none of them could see a file at the path.
                return NotFound();
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                return Failed(e, filePath);
            }
        }

        public async Task<BoxFileValidationResult> TestIfFileExistsByIds(string fileId, string userId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var adminClient = await _boxClientFactory.CreateAdminClient(_boxStorage.StorageCredentials, cancellationToken).ConfigureAwait(false);
                // The user is fetched straight by id, with no name filter. The file is then read
                // through that user's client, so it must be visible to that user.
                var user = await _boxRequestsFactory.CreateBoxUsersRequests().GetBoxUserById(adminClient, userId, cancellationToken).ConfigureAwait(false);
                var userClient = await _boxClientFactory.CreateUserClient(user.Id, adminClient, cancellationToken).ConfigureAwait(false);
                var file = await userClient.FilesManager.GetInformationAsync(fileId).ConfigureAwait(false);
                // A null answer maps to NotFound. Errors thrown by the Box calls, such as an
                // unknown id, go to Failed instead.
                return file is null ? NotFound() : Found(file, user);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                return Failed(e, fileId);
            }
        }

        /// <summary>
        /// Only a success carries data: the file and the user whose client found it. No response
        /// key or message is set.
        /// </summary>
        private static BoxFileValidationResult Found(BoxFile file, BoxUser user) => new()
        {
            File = file,
            User = user,
            Result = StorageValidationResult.ResultType.Success
        };

        /// <summary>
        /// Both lookups share this result, so the id lookup also reports the path-invalid key and
        /// message.
        /// </summary>
        private static BoxFileValidationResult NotFound() => new()
        {
            Result = StorageValidationResult.ResultType.FailedFileNotFound,
            ResponseKey = UiLocalizationKey.TestIfFileExistsFailedPathIsInvalid,
            ResponseMessage = UiLocalizationMessage.TestIfFileExistsFailedPathIsInvalid
        };

        /// <summary>
        /// Logs the exception together with the path or id being tested, then returns a generic
        /// failure whose key and message carry no exception detail.
        /// </summary>
        private static BoxFileValidationResult Failed(Exception e, string file)
        {
            ServiceLogger.LogException(LoggerName.Rest, $"Test if file exists failed for Box file {file}", e);
            return new BoxFileValidationResult
            {
                Result = StorageValidationResult.ResultType.FailedToTestIfFileExists,
                ResponseKey = UiLocalizationKey.TestIfFileExistsFailed,
                ResponseMessage = UiLocalizationMessage.TestIfFileExistsFailed
            };
        }
    }
}
