/*
 * Outcome of importing email notification settings: either success or no existing configuration
 * found.
 */
namespace jalridex.mdcs.api.gateway;

internal sealed class ImportEmailNotificationsConfigResponse
{
    internal enum EmailNotificationsResult
    {
        Success,
        NotFound
    }

    internal EmailNotificationsResult NotificationsResult { get; init; }
}
