/*
 * Adds a deployment tag to a tracing Activity or a metric TagList and, when multi-tenant mode is
 * on, a tenant tag as well. The deployment id is cached after first use. The multi-tenant switch
 * is read once, at construction. The tenant id is looked up again on every call.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.optel;

namespace jalridex.mdss.optel;

public sealed class SpanAttribute(string key, string value)
{
    public string Key { get; } = key ?? throw new ArgumentNullException(nameof(key));
    public string Value { get; } = value ?? throw new ArgumentNullException(nameof(value));
}

internal class MdssOptelEnricher : IMdssOptelEnricher
{
    private const string MultiTenantEnabledEnvName = "MULTI_TENANT_ENABLED";
    private const string DeploymentIdTagKey = "client.deployment.id";
    private const string TenantIdTagKey = "client.tenant.id";

    private readonly bool _isMultiTenantEnabled;
    private string? _deploymentId;
    private readonly IDeploymentProvider _deploymentProvider;
    private readonly IServiceScopeFactory _scopeFactory;

    /// <summary>
    /// The id is fetched on first use and kept; a null result is not cached, so the provider is
    /// asked again next time.
    /// </summary>
    private string DeploymentId => _deploymentId ?? (_deploymentId = _deploymentProvider.DeploymentId);

    public MdssOptelEnricher(IDeploymentProvider deploymentProvider, IServiceScopeFactory scopeFactory)
    {
        _deploymentProvider = deploymentProvider;
        _scopeFactory = scopeFactory;
        _isMultiTenantEnabled = IsMultiTenantEnabled();
    }

    public void Enrich(Activity activity)
    {
        if (activity == null)
        {
            return;
        }

        activity.SetTag(DeploymentIdTagKey, DeploymentId);

        // ITenantProvider is registered as scoped, so each call opens its own scope, which is
        // disposed at the end of this block.
        if (_isMultiTenantEnabled)
        {
            using var scope = _scopeFactory.CreateScope();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var tenantId = tenantProvider.TenantId;
            activity.SetTag(TenantIdTagKey, tenantId);
        }
    }

    /// <summary>
    /// TagList is a struct, so it is passed by ref; otherwise the added tags would not reach the
    /// caller's copy.
    /// </summary>
    public void Enrich(ref TagList tagList)
    {
        tagList.Add(DeploymentIdTagKey, DeploymentId);

        if (_isMultiTenantEnabled)
        {
            using var scope = _scopeFactory.CreateScope();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var tenantId = tenantProvider.TenantId;
            tagList.Add(TenantIdTagKey, tenantId);
        }
    }

    private static bool IsMultiTenantEnabled()
    {
        // Only a value that bool.TryParse reads as true, such as "true" or "TRUE", enables the
        // mode; a missing variable or "yes" yields false.
        return bool.TryParse(Environment.GetEnvironmentVariable(MultiTenantEnabledEnvName), out var isEnabled) && isEnabled;
    }
}
