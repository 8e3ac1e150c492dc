/*
 * At startup, asks the ASP.NET Core authentication scheme provider for the dynamic OIDC scheme of
 * each enabled OpenID Connect SSO configuration and discards the result. OnStarted creates one DI
 * scope. In multi-tenant mode it loads all tenants and, for each one, sets the tenant id on the
 * scope's tenant provider before reading that tenant's SSO configurations. Otherwise it handles
 * the first matching on-prem configuration. Any exception is logged as a warning and not rethrown.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal sealed class DynamicOidcPreWarmService : IDynamicOidcPreWarmService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public DynamicOidcPreWarmService(IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        try
        {
            // The same scope serves every tenant, so the tenant id on its tenant provider is
            // overwritten for each tenant in turn; the loop awaits each tenant before starting the
            // next.
            using var scope = _serviceScopeFactory.CreateScope();
            if (EnvironmentVariable.MultiTenantEnabled)
            {
                var tenantRepository = scope.ServiceProvider.GetRequiredService<ITenantRepository>();
                var tenants = await tenantRepository.GetAll(cancellationToken);
                foreach (var tenant in tenants)
                {
                    await SetupSsoConfigurationsOfTenant(scope, tenant, cancellationToken);
                }

                // Returning here keeps multi-tenant mode from also running the on-prem path.
                return;
            }

            await SetupSsoConfigurationsOfOnprem(scope, cancellationToken);
        }
        catch (Exception exception)
        {
            // An exception for one tenant ends the loop, so later tenants are not processed, but
            // startup itself does not fail.
            Serilog.Log.Warning(exception, "Dynamic OIDC pre-warm failed");
        }
    }

    private static async Task SetupSsoConfigurationsOfTenant(IServiceScope scope, Tenant tenant, CancellationToken cancellationToken)
    {
        // Set before the repository is resolved and queried, so anything that reads the tenant
        // provider sees this tenant.
        scope.ServiceProvider.GetRequiredService<jalridex.mdcs.common.ITenantProvider>().SetTenantId(tenant.Id);

        var ssoConfigRepository = scope.ServiceProvider.GetRequiredService<ISsoConfigRepository>();
        var ssoConfigurations = (await ssoConfigRepository.GetAll(cancellationToken)).ToList();

        foreach (var ssoConfig in ssoConfigurations)
        {
            if (!ssoConfig.IsEnabled || ssoConfig.SsoType != SingleSignOnType.OpenIdConnect || string.IsNullOrWhiteSpace(ssoConfig.TenantId)) continue;
            // For TenantId t1 and provider X, the scheme name is oidc:t1:X.
            var schemePreWarm = $"oidc:{ssoConfig.TenantId}:{ssoConfig.SsoProvider}";
            _ = await scope.ServiceProvider.GetRequiredService<IAuthenticationSchemeProvider>().GetSchemeAsync(schemePreWarm);
            Serilog.Log.Debug("Pre-warmed dynamic OIDC scheme {Scheme}", schemePreWarm);
        }
    }

    private static async Task SetupSsoConfigurationsOfOnprem(IServiceScope scope, CancellationToken cancellationToken)
    {
        var ssoConfigRepository = scope.ServiceProvider.GetRequiredService<ISsoConfigRepository>();
        var ssoConfigurations = (await ssoConfigRepository.GetAll(cancellationToken)).ToList();

        // Only the first enabled OIDC configuration is used; any others are ignored.
        var oidcOnlySso = ssoConfigurations.FirstOrDefault(ssoConfig =>
            ssoConfig.IsEnabled && ssoConfig.SsoType == SingleSignOnType.OpenIdConnect);

        if (oidcOnlySso != null)
        {
            // The tenant segment is left empty, so provider X gives oidc::X.
            var scheme = $"oidc::{oidcOnlySso.SsoProvider}";
            _ = await scope.ServiceProvider.GetRequiredService<IAuthenticationSchemeProvider>().GetSchemeAsync(scheme);
            Serilog.Log.Debug("Pre-warmed dynamic OIDC scheme {Scheme}", scheme);
        }
    }
}
