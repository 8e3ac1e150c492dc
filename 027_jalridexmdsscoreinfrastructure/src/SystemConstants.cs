/*
 * Identity strings for actions the system performs itself; the user and tenant strings differ only
 * in case.
 */
namespace jalridex.mdss.core.infrastructure;

public static class SystemConstants
{
    public const string SystemUser = "System";
    public const string SystemTenant = "system";

}
