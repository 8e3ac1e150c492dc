/*
 * Validates a Box storage source for one named user. An admin client searches users by the
 * configured name, and the first exact match by display name or login is taken. That user's id is
 * then used to build a client that resolves the optional folder path. Finally the user's id, name
 * and resolved path are written back into the shared BoxStorage. Lookup failures surface as
 * exceptions, not as a failed result. GetUsers repeats the search with a caller-supplied admin
 * client and keeps only active users with files.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Exceptions;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class BoxUserOrAppValidator : IBoxValidatorBySource
    {
        /// <summary>
        /// userName is the search term and the exact-match key; null is rejected, but an empty
        /// string is accepted.
        /// </summary>
        public BoxUserOrAppValidator(
            IBoxClientFactory boxClientFactory,
            IBoxRequestsFactory boxRequestsFactory,
            BoxStorage boxStorage,
            string userName)
        {
            _boxClientFactory   = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
            _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
            _boxStorage         = boxStorage ?? throw new ArgumentNullException(nameof(boxStorage));
            _userName           = userName ?? throw new ArgumentNullException(nameof(userName));
        }

        public async Task<StorageValidationResult> ValidateBox(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var adminClient = await _boxClientFactory.CreateAdminClient(_boxStorage.StorageCredentials, cancellationToken)
                                                     .ConfigureAwait(false);
            var boxUserRequests = _boxRequestsFactory.CreateBoxUsersRequests();
            var boxItemRequests = _boxRequestsFactory.CreateBoxItemsRequests();
            // Only these at most 100 search results are checked for an exact match.
            var users = await boxUserRequests.RetrieveFilteredBoxUsers(adminClient, _userName, maxUsers: 100, cancellationToken)
                                             .ConfigureAwait(false);
            // match by name or login
            var filteredBoxUser = users.FirstOrDefault(o =>
                string.Equals(o.Name, _userName, StringComparison.Ordinal) ||
                string.Equals(o.Login, _userName, StringComparison.Ordinal));

            // Ordinal comparison is case-sensitive, so "jane" will not match a user named "Jane".
            if (filteredBoxUser is null)
            {
                throw new BoxUserNotFoundException("Failed to find user " + _userName);
            }
            // Folder resolution runs through a client built for the matched user's id, not through
            // the admin client.
            var usrBoxClient = await _boxClientFactory.CreateUserClient(filteredBoxUser.Id, adminClient, cancellationToken)
                                                      .ConfigureAwait(false);
            // A null, empty or whitespace path skips the folder check and is left unchanged.
            if (!string.IsNullOrWhiteSpace(_boxStorage.Source.FolderPath))
            {
                var configFolder = await boxItemRequests.GetBoxStorageConfiguredFolder(usrBoxClient, _boxStorage.Source.FolderPath, cancellationToken)
                                                        .ConfigureAwait(false);
                if (configFolder is null)
                {
                    throw new BoxFolderNotFoundException("Failed to find the folder " + _boxStorage.Source.FolderPath + " for user " + _userName);
                }
                // Leading slashes are stripped, e.g. "/Shared/Reports" becomes "Shared/Reports".
                _boxStorage.Source.FolderPath = configFolder.GetFullPath().TrimStart('/');
            }
            // These writes happen only after every lookup succeeds, and the caller's BoxStorage
            // instance sees them.
            _boxStorage.Source.UserId = filteredBoxUser.Id;
            _boxStorage.Source.UserName = filteredBoxUser.Name;
            return new StorageValidationResult { Result = StorageValidationResult.ResultType.Success };
        }

        public async Task<System.Collections.Generic.IEnumerable<BoxUser>> GetUsers(IBoxClient adminClient,
                                                                                    CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var boxUserRequests = _boxRequestsFactory.CreateBoxUsersRequests();
            var users = await boxUserRequests.RetrieveFilteredBoxUsers(adminClient, _userName, maxUsers: 100, cancellationToken)
                                             .ConfigureAwait(false);
            // Where is deferred, so the activity check runs only when the caller enumerates the
            // result.
            return users.Where(u => u.IsUserActiveAndHasFiles());
        }

        private readonly IBoxClientFactory _boxClientFactory;
        private readonly IBoxRequestsFactory _boxRequestsFactory;
        /// <summary>
        /// readonly fixes only the reference; ValidateBox still mutates this object's Source.
        /// </summary>
        private readonly BoxStorage _boxStorage;
        private readonly string _userName;
    }
}
