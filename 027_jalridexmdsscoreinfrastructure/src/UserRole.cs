namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// DEPRECATED: Use ABAC role bindings instead.
/// This enum is maintained for backward compatibility only.
/// Use AbacRepository to query user roles and permissions via ABAC system.
/// </summary>
[Obsolete("UserRole enum is deprecated. Use ABAC role bindings instead via AbacRepository and assign permissions through the /api/abac endpoints.", false)]
public enum UserRole
{
    /// <summary>
    /// Obsolete with false, so uses compile with a warning, not an error. None is 0 and the
    /// default.
    /// </summary>
    None = 0,

    ReadOnlyAdministrator = 1,

    Administrator = 2,

    /// <summary>
    /// Value 3 is skipped; Invalid is pinned at 999.
    /// </summary>
    SsoAdministrator = 4,

    SsoReadOnlyAdministrator = 5,

    TenantAdministrator = 6,

    Invalid = 999
}
