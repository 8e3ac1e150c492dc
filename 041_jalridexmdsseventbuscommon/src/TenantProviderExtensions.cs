using jalridex.mdcs.common;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Provides extension methods for the <see cref="ITenantProvider"/> interface to configure
/// tenant information from event bus messages or explicit tenant identifiers.
/// </summary>
public static class TenantProviderExtensions
{
    /// <summary>
    /// Extracts the tenant identifier from an EventBus message and sets it in the tenant provider for the current request or operation scope.
    /// </summary>
    /// <typeparam name="T">The type of the EventBus message, which must be derived from <see cref="EventBusInternalMessage"/>.</typeparam>
    /// <param name="tenantProvider">The tenant provider instance to configure.</param>
    /// <param name="message">The incoming message containing tenant information.</param>
    /// <exception cref="InvalidOperationException">Thrown when the tenant ID cannot be found in the message.</exception>
    public static void ConfigureFromEvent<T>(this ITenantProvider tenantProvider, T message) where T : EventBusInternalMessage
    {
        // With multi-tenancy off, the provider is left untouched and the message's TenantId is
        // never checked, so a message with no tenant passes silently.
        if (!EnvironmentVariable.MultiTenantEnabled)
        {
            return;
        }

        // A whitespace-only ID is rejected just like null or empty. A null message throws
        // NullReferenceException here rather than InvalidOperationException.
        if (string.IsNullOrWhiteSpace(message.TenantId))
        {
            throw new InvalidOperationException("TenantId has not been set on the incoming EventBus Message.");
        }

        tenantProvider.SetTenantId(message.TenantId);
    }

    /// <summary>
    /// Configures the tenant provider from a tenant identifier explicitly.
    /// This method is useful for scenarios like scheduled jobs, background tasks, cron jobs,
    /// or worker services where tenant information is not present in HTTP requests.
    /// </summary>
    /// <param name="tenantProvider">The tenant provider instance to configure.</param>
    /// <param name="tenantId">The tenant identifier to set.</param>
    /// <exception cref="InvalidOperationException">Thrown when the tenant ID is null, empty or whitespace.</exception>
    public static void ConfigureFromTenant(this ITenantProvider tenantProvider, string tenantId)
    {
        // Same rule as ConfigureFromEvent: when multi-tenancy is off, even a blank tenantId is
        // accepted and ignored.
        if (!EnvironmentVariable.MultiTenantEnabled)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(tenantId))
        {
            throw new InvalidOperationException("TenantId is null.");
        }

        tenantProvider.SetTenantId(tenantId);
    }
}
