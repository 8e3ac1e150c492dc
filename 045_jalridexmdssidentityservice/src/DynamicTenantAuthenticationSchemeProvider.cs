using System.Collections.Concurrent;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

using Serilog;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Provides authentication schemes for tenant-specific Single Sign-On (SSO) configurations,
/// dynamically adding and managing schemes based on the tenant's unique identifier and the selected SSO provider.
/// This class extends the default functionality of the AuthenticationSchemeProvider, allowing for the
/// initialization and removal of schemes at runtime only if necessary.
/// </summary>
internal sealed class DynamicTenantAuthenticationSchemeProvider(
    IOptions<AuthenticationOptions> options,
    IServiceProvider sp) : AuthenticationSchemeProvider(options)
{
    /// <summary>
    /// How long a scheme name that failed to initialize is answered from the base provider without
    /// another configuration lookup.
    /// </summary>
    private static readonly TimeSpan NegativeTtl = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Scheme names whose initialization has started or finished; the byte value is unused, only
    /// the key matters.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _initialized = new();
    /// <summary>
    /// Scheme names that failed, with the time until which they stay marked as missing.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTimeOffset> _missing = new();

    /// <summary>
    /// Retrieves an authentication scheme by its name. If the scheme is not pre-registered,
    /// it checks for OpenID Connect-specific initialization or retrieves the default scheme as a fallback.
    /// </summary>
    /// <param name="name">The name of the authentication scheme to retrieve.</param>
    /// <returns>The authentication scheme associated with the specified name. Returns <c>null</c> if the scheme cannot be found or initialized.</returns>
    public override async Task<AuthenticationScheme> GetSchemeAsync(string name)
    {
        // Only names of the form "oidc:{tenant}:{provider}" are built on demand; all others go to
        // the default provider.
        if (!name.StartsWith("oidc:", StringComparison.OrdinalIgnoreCase))
        {
            return await base.GetSchemeAsync(name).ConfigureAwait(false);
        }

        // Inside the 30 second window after a failure the base lookup is returned, which normally
        // yields null for an unregistered name.
        if (IsStillMissing(name))
        {
            return await base.GetSchemeAsync(name).ConfigureAwait(false);
        }

        // TryAdd lets exactly one concurrent caller build the scheme; the others fall through to
        // the base lookup, which may return null until that caller has added it.
        if (!_initialized.TryAdd(name, 0))
        {
            return await base.GetSchemeAsync(name).ConfigureAwait(false);
        }

        return await InitializeOpenIdScheme(name).ConfigureAwait(false);
    }

    /// <summary>
    /// Invalidates the dynamic OpenID Connect authentication scheme associated with the specified tenant and SSO provider.
    /// This ensures the scheme will be rebuilt on the next authentication request.
    /// </summary>
    /// <param name="tenantId">The unique identifier of the tenant whose scheme is to be invalidated.</param>
    /// <param name="provider">The SSO provider whose scheme is to be invalidated.</param>
    public void Invalidate(string tenantId, SingleSignOnProvider provider)
    {
        // An empty tenant gives a name with an empty middle part, for example "oidc::Okta",
        // matching what the parser accepts.
        var name = string.IsNullOrWhiteSpace(tenantId)
            ? $"oidc::{provider}"
            : $"oidc:{tenantId}:{provider}";

        // Removing both markers makes the next GetSchemeAsync rebuild the scheme even inside a
        // negative window.
        RemoveScheme(name);
        _initialized.TryRemove(name, out _);
        _missing.TryRemove(name, out _);
        Log.Debug("Invalidated dynamic OIDC scheme {Scheme}; will rebuild on next request.", name);
    }

    private async Task<AuthenticationScheme> InitializeOpenIdScheme(string name)
    {
        try
        {
            // Both the name shape and the provider enum value, case-insensitive, must be valid.
            if (!TryParseAuthenticationSchemeName(name, out var tenantId, out var provider) ||
                !Enum.TryParse(provider, ignoreCase: true, out SingleSignOnProvider ssoProvider))
            {
                Log.Warning("Dynamic OIDC scheme name {Scheme} failed validation.", name);
                MarkMissing(name);
                // Each failure path clears the initialized flag so the name can be retried once
                // the negative window ends.
                _initialized.TryRemove(name, out _);
                return await base.GetSchemeAsync(name).ConfigureAwait(false);
            }

            // A fresh scope is used so the tenant set here applies only to this lookup and not to
            // the current request.
            using var scope = sp.CreateScope();
            // tenant resolution provider
            if (!string.IsNullOrWhiteSpace(tenantId))
            {
                var ambientTenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                // The configuration store reads for the ambient tenant, so the tenant must be set
                // before the store is resolved.
                ambientTenantProvider.SetTenantId(tenantId);
            }

            // SSO configurations store
            var ssoConfigStore = scope.ServiceProvider.GetRequiredService<ITenantSsoConfigStore>();

            // Check SSO configuration before dynamic scheme registration.
            // If no config exists, keep default auth providers untouched.
            var ssoConfigDto = await ssoConfigStore.GetSsoConfig(SingleSignOnType.OpenIdConnect, ssoProvider).ConfigureAwait(false);
            if (ssoConfigDto is null)
            {
                Log.Warning("No OIDC configuration for tenant {Tenant} provider {Provider}. Scheme {Scheme} not added.",
                    tenantId, provider, name);

                MarkMissing(name);
                _initialized.TryRemove(name, out _);
                return await base.GetSchemeAsync(name).ConfigureAwait(false);
            }

            // The scheme name doubles as its display name; handler options are resolved elsewhere
            // when it runs.
            AddScheme(new AuthenticationScheme(name, name, typeof(OpenIdConnectHandler)));
            Log.Debug("Initialized dynamic OIDC scheme {Scheme} for tenant {Tenant} provider {Provider}.", name, tenantId, provider);
            return await base.GetSchemeAsync(name).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed initializing dynamic OIDC scheme {Scheme}.", name);
            MarkMissing(name);
            _initialized.TryRemove(name, out _);
            return await base.GetSchemeAsync(name).ConfigureAwait(false);
        }
    }

    // -------- helpers --------

    private bool IsStillMissing(string name)
    {
        if (_missing.TryGetValue(name, out var until))
        {
            // Expired entries are removed when read, so the dictionary only shrinks on lookup or
            // invalidation.
            if (until > DateTimeOffset.UtcNow) return true;
            _missing.TryRemove(name, out _);
        }
        return false;
    }

    private void MarkMissing(string name)
        => _missing[name] = DateTimeOffset.UtcNow.Add(NegativeTtl);

    private static bool TryParseAuthenticationSchemeName(string name, out string? tenantId, out string provider)
    {
        tenantId = null;
        provider = string.Empty;
        var parts = name.Split(':');
        // A tenant id containing ':' gives more than three parts and is rejected.
        if (parts.Length != 3) return false;
        // A blank tenant part leaves tenantId null, which skips tenant selection.
        if (!string.IsNullOrWhiteSpace(parts[1])) tenantId = parts[1];
        provider = parts[2];
        return true;
    }
}
