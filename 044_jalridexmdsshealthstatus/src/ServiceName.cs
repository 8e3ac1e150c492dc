/*
 * Defines name constants for probed services; the licensing probe uses one as its status name.
 */
namespace jalridex.mdss.health.status;

public static class ServiceName
{
    public const string Redis = "Redis";
    public const string EventBus = "EventBus";
    public const string LicensingService = "LicensingService";
    public const string Database = "Database";
}
