/*
 * Wraps a Box SDK client behind IBoxClient and forwards every property read to the wrapped
 * instance, which exposes its config, auth repository and managers.
 */
using System;
using Box.V2;
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Managers;

namespace jalridex.mdcs.box
{
    /// <summary>
    /// Box Client SDK wrapper where each manager can be mocked for unit testing reasons
    /// </summary>
    public sealed class BoxClient : IBoxClient
    {
        private readonly Box.V2.BoxClient _boxClient;

        /// <summary>
        /// The constructor is private, so the explicit conversion below is the only way to create
        /// one. A null SDK client fails here with ArgumentNullException.
        /// </summary>
        private BoxClient(Box.V2.BoxClient boxClient)
        {
            _boxClient = boxClient ?? throw new ArgumentNullException(nameof(boxClient));
        }

        /// <summary>
        /// The admin and user initializers call this as (BoxClient)sdkClient to wrap what
        /// BoxJWTAuth returns.
        /// </summary>
        public static explicit operator BoxClient(Box.V2.BoxClient boxClient)
        {
            return new BoxClient(boxClient);
        }

        public IBoxConfig Config => _boxClient.Config;
        /// <summary>
        /// Exposes the SDK's Auth property under a different name.
        /// </summary>
        public IAuthRepository AuthRepository => _boxClient.Auth;
        public BoxUsersManager UsersManager => _boxClient.UsersManager;
        public BoxGroupsManager GroupsManager => _boxClient.GroupsManager;

        public BoxFoldersManager FoldersManager => _boxClient.FoldersManager;

        public BoxFilesManager FilesManager => _boxClient.FilesManager;

        public BoxSearchManager SearchManager => _boxClient.SearchManager;

        public BoxMetadataManager MetadataManager => _boxClient.MetadataManager;
    }
}
