/*
 * Immutable record of six boolean import/export flags, compared by value.
 */
namespace jalridex.mdss.core.infrastructure
{
    public record ImportExportOptions(bool Smtp, bool License, bool Retention, bool Notifications, bool Users, bool NotificationsPartialFailure)
    {
    }
}
