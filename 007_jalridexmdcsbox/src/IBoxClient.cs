using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Managers;

namespace jalridex.mdcs.box;

public interface IBoxClient
{
    IBoxConfig Config { get; }
    /// <summary>
    /// Holds the session whose access token a download link carries.
    /// </summary>
    IAuthRepository AuthRepository { get; }
    /// <summary>
    /// The user retrievers reach the API only through this manager.
    /// </summary>
    BoxUsersManager UsersManager { get; }

    BoxGroupsManager GroupsManager { get; }

    BoxFoldersManager FoldersManager { get; }

    BoxFilesManager FilesManager { get; }

    BoxSearchManager SearchManager { get; }

    BoxMetadataManager MetadataManager { get; }
}
