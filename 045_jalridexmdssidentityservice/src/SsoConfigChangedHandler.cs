using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Reacts to a changed SSO setting by dropping the cached OpenID Connect scheme and its options, so
/// the next sign-in rebuilds both from the saved configuration.
/// </summary>
internal sealed class SsoConfigChangedHandler : INotificationHandler<SsoConfigChangedNotification>
{
    private readonly Microsoft.AspNetCore.Authentication.IAuthenticationSchemeProvider _schemeProvider;
    private readonly Microsoft.Extensions.Options.IOptionsMonitorCache<Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectOptions> _optionsCache;

    public SsoConfigChangedHandler(
        Microsoft.AspNetCore.Authentication.IAuthenticationSchemeProvider schemeProvider,
        Microsoft.Extensions.Options.IOptionsMonitorCache<Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectOptions> optionsCache)
    {
        _schemeProvider = schemeProvider;
        _optionsCache = optionsCache;
    }

    public async Task Handle(SsoConfigChangedNotification notification, CancellationToken cancellationToken)
    {
        // Only the dynamic tenant provider can rebuild schemes on demand; with any other provider
        // there is nothing to invalidate, so the handler stops here.
        if (_schemeProvider is not DynamicTenantAuthenticationSchemeProvider dyn)
        {
            return;
        }

        var tenantId = notification.TenantId ?? string.Empty;
        // The scheme name must match the options cache key used below. A null tenant becomes an
        // empty segment, for example "oidc::Provider".
        var schemeName = $"oidc:{tenantId}:{notification.Provider}";
        
        // Remove the cached scheme before the options cache entry to force complete reinitialization
        Microsoft.AspNetCore.Authentication.AuthenticationScheme? existingScheme = null;
        // A failed lookup is logged and treated the same as a scheme that is not cached.
        try
        {
            existingScheme = await _schemeProvider.GetSchemeAsync(schemeName);
        }
        catch (Exception ex)
        {
            Log.Debug(ex, "Could not find OIDC scheme {Scheme}", schemeName);
            // Ignore if the scheme is not cached.
        }

        if (existingScheme != null)
        {
            try
            {
                // A failure here is only logged; the invalidation and options removal below still
                // run.
                _schemeProvider.RemoveScheme(schemeName);
                Log.Debug("Removed OIDC scheme {Scheme} to force complete reinitialization with new Authority", schemeName);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to remove OIDC scheme {Scheme} during SSO config change", schemeName);
            }
        }

        var provider = notification.Provider;

        // Mark the provider as invalid so dynamic construction uses the latest configuration
        dyn.Invalidate(notification.TenantId, notification.Provider);
        
        // Remove the options cache entry, which is keyed by the scheme name,
        // so that the new configuration is picked up
        _optionsCache.TryRemove(schemeName);
        
        Log.Debug(
            "Invalidated dynamic OIDC scheme and options cache for tenant {Tenant} provider {Provider}",
            tenantId,
            provider);
    }
}
