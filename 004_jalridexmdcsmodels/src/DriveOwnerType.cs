namespace jalridex.mdcs.models;

/// <summary>
/// Kinds of owner a drive can have: a user, a group or a site.
/// </summary>
public enum DriveOwnerType
{
    User,
    Group,
    Site
}
