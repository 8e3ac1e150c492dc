namespace jalridex.mdss.identity.service;

/// <summary>Table names the raw SQL of the repositories writes to.</summary>
internal static class Tables
{
    public const string UsersTable = "users";
    public const string TenantsTable = "tenants_config";
}
