namespace jalridex.mdcs.models;

/// <summary>
/// User roles: none, read-only administrator, administrator and service.
/// </summary>
public enum UserRole
{
    None,
    ReadOnlyAdministrator,
    Administrator,
    ServiceRole
}
