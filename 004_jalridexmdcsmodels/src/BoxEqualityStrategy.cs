namespace jalridex.mdcs.models;

/// <summary>
/// Field sets compared to decide whether two storage configurations match; ByAll = 100 stands apart
/// from the numbered combinations.
/// </summary>
public enum BoxEqualityStrategy
{
    ByClientId = 0,
    ByUserNameAndClientId = 1,
    ByFolderPathAndUserNameAndClientId = 2,
    ByFolderPathAndGroupNameAndClientId = 3,
    ByUserNameAndGroupNameAndClientId = 4,
    ByAll = 100
}
