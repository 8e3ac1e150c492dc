// Stands in for the Box SDK (Box.V2): a client acting as one user, with one manager per API area.
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Managers;

namespace Box.V2;

public sealed class BoxClient
{
    /// <summary>
    /// This constructor is internal and reads from a BoxStore, unlike Box.V2, whose public
    /// BoxClient constructor takes a config and an OAuth session.
    /// </summary>
    internal BoxClient(IBoxConfig config, OAuthSession session, BoxStore store)
    {
        Config = config;
        Auth = new AuthRepository(session);
        UsersManager = new BoxUsersManager(store);
        GroupsManager = new BoxGroupsManager(store);
        FoldersManager = new BoxFoldersManager(store);
        FilesManager = new BoxFilesManager(store);
        SearchManager = new BoxSearchManager(store);
        MetadataManager = new BoxMetadataManager(store);
    }

    public IBoxConfig Config { get; }
    public IAuthRepository Auth { get; }
    public BoxUsersManager UsersManager { get; }
    public BoxGroupsManager GroupsManager { get; }
    public BoxFoldersManager FoldersManager { get; }
    public BoxFilesManager FilesManager { get; }
    public BoxSearchManager SearchManager { get; }
    public BoxMetadataManager MetadataManager { get; }
}
