/*
 * Decides whether two BoxStorage values are the same for set and dictionary lookups, using one of
 * six strategies fixed at construction; the default compares only the client ID. Each strategy is
 * built from small helpers. The user-name and group-name helpers each include the client-ID check,
 * so every strategy compares the client ID. The path helper compares only the folder path and is
 * always paired with one of those helpers. Equals and GetHashCode switch on the same field, each
 * hash concatenates the fields its strategy compares, and undefined enum values fall back to the
 * client ID.
 */
namespace jalridex.mdcs.models;

public sealed class BoxStorageEqualityComparer : IEqualityComparer<BoxStorage>
{
    private readonly BoxEqualityStrategy _strategy;

    public BoxStorageEqualityComparer(BoxEqualityStrategy strategy = BoxEqualityStrategy.ByClientId)
    {
        _strategy = strategy;
    }

    public bool Equals(BoxStorage? b1, BoxStorage? b2)
    {
        // handle nulls
        if (b2 == null && b1 == null)
        {
            return true;
        }

        // Only one side can be null here, because the both-null case returned above.
        if (b1 == null || b2 == null)
        {
            return false;
        }

        // choose the implemented strategy
        var areEquals = _strategy switch
        {
            BoxEqualityStrategy.ByUserNameAndClientId => EqualsByUserName(b1, b2),
            BoxEqualityStrategy.ByFolderPathAndUserNameAndClientId => EqualsByFolderPathUserNameClientId(b1, b2),
            BoxEqualityStrategy.ByFolderPathAndGroupNameAndClientId => EqualsByFolderPathAndGroupNameAndClientId(b1, b2),
            BoxEqualityStrategy.ByClientId => EqualsByClientId(b1, b2),
            BoxEqualityStrategy.ByUserNameAndGroupNameAndClientId => EqualsByUserNameGroupNameClientId(b1, b2),
            BoxEqualityStrategy.ByAll => EqualsByAll(b1, b2),
            _ => EqualsByClientId(b1, b2)
        };
        return areEquals;
    }

    private static bool EqualsByAll(BoxStorage b1, BoxStorage b2)
    {
        // The client ID is checked twice through the two helpers, which gives the same result as
        // checking it once.
        return EqualsByUserName(b1, b2) && EqualsByGroupName(b1, b2) && EqualsByPath(b1, b2);
    }

    private static bool EqualsByUserNameGroupNameClientId(BoxStorage b1, BoxStorage b2)
    {
        return EqualsByUserName(b1, b2) && EqualsByGroupName(b1, b2);
    }

    private static bool EqualsByClientId(BoxStorage b1, BoxStorage b2)
    {
        return string.Equals(b1.StorageCredentials?.ClientId, b2.StorageCredentials?.ClientId);
    }

    private static bool EqualsByUserName(BoxStorage b1, BoxStorage b2)
    {
        return EqualsByClientId(b1, b2) && string.Equals(b1.Source?.UserName, b2.Source?.UserName);
    }

    private static bool EqualsByGroupName(BoxStorage b1, BoxStorage b2)
    {
        return EqualsByClientId(b1, b2) && string.Equals(b1.Source?.GroupName, b2.Source?.GroupName);
    }

    private static bool EqualsByFolderPathUserNameClientId(BoxStorage b1, BoxStorage b2)
    {
        return EqualsByUserName(b1, b2) && EqualsByPath(b1, b2);
    }

    private static bool EqualsByPath(BoxStorage b1, BoxStorage b2)
    {
        // Does not check the client ID by itself; every caller combines it with the user-name or
        // group-name helper.
        return string.Equals(b1.Source?.FolderPath, b2.Source?.FolderPath);
    }

    private static bool EqualsByFolderPathAndGroupNameAndClientId(BoxStorage b1, BoxStorage b2)
    {
        return EqualsByGroupName(b1, b2) && string.Equals(b1.Source?.FolderPath, b2.Source?.FolderPath);
    }

    public int GetHashCode(BoxStorage obj)
    {
        // Unlike Equals, this uses StorageCredentials and Source without null checks, so both must
        // be set. ByClientId and the fallback also need a non-null ClientId, while the
        // concatenating cases turn a null field into empty text.
        return _strategy switch
        {
            BoxEqualityStrategy.ByUserNameAndClientId => (obj.StorageCredentials.ClientId + obj.Source.UserName).GetHashCode(),
            BoxEqualityStrategy.ByUserNameAndGroupNameAndClientId => (obj.StorageCredentials.ClientId + obj.Source.UserName + obj.Source.GroupName).GetHashCode(),
            BoxEqualityStrategy.ByFolderPathAndUserNameAndClientId => (obj.StorageCredentials.ClientId + obj.Source.UserName + obj.Source.FolderPath).GetHashCode(),
            BoxEqualityStrategy.ByFolderPathAndGroupNameAndClientId => (obj.StorageCredentials.ClientId + obj.Source.GroupName + obj.Source.FolderPath).GetHashCode(),
            BoxEqualityStrategy.ByAll => (obj.StorageCredentials.ClientId + obj.Source.GroupName + obj.Source.UserName + obj.Source.FolderPath).GetHashCode(),
            BoxEqualityStrategy.ByClientId => obj.StorageCredentials.ClientId.GetHashCode(),
            _ => obj.StorageCredentials.ClientId.GetHashCode()
        };
    }
}
