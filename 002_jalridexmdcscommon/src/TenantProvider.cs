/*
 * Holds a tenant ID set at runtime; reading it before a non-blank value is set throws
 * InvalidOperationException, and setting it again overwrites the old value.
 */
namespace jalridex.mdcs.common;

public class TenantProvider : ITenantProvider
{
    public string TenantId
    {
        get
        {
            if(string.IsNullOrWhiteSpace(CurrentTenantId))
                throw new InvalidOperationException("TenantId has not been set for the current context.");

            return CurrentTenantId;
        }
    }

    public void SetTenantId(string tenantId)
    {
        CurrentTenantId = tenantId;
    }

    private string CurrentTenantId = string.Empty;
}
