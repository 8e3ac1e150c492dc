using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry;
using OpenTelemetry.Instrumentation.AspNetCore;
using OpenTelemetry.Instrumentation.Http;
using jalridex.mdcs.common;
using jalridex.optel;

namespace jalridex.mdss.optel;

/// <summary>
/// Extends <see cref="IServiceCollection"/> with MDSS telemetry registrations.
/// </summary>
public static class MdssTelemetryInitializer
{
    /// <summary>
    /// Registers all MDSS telemetry services including traces, metrics and related components.
    /// </summary>
    /// <param name="services">
    /// The service collection to add MDSS telemetry services to.
    /// </param>
    public static void AddMdssTelemetry(this IServiceCollection services)
    {
        services.AddSingleton<IOptelActivitySource>(sp =>
            new OptelActivitySource(NamingRules.EnsureValidActivitySourceNameFormat(Environment.GetEnvironmentVariable("OPTEL_ACTIVITY_SOURCENAME")))
        );

        services.AddSingleton<IOptelMeter>(sp =>
            new OptelMeter(NamingRules.EnsureValidMeterNameFormat(Environment.GetEnvironmentVariable("OPTEL_METER_NAME")))
        );

        services.AddSingleton<IMdssOptelEnricher, MdssOptelEnricher>();
        services.AddSingleton<IDeploymentProvider, DeploymentProvider>();
        services.AddScoped<ITenantProvider, TenantProvider>();             
        services.AddSingleton<IJalridexTelemetryManager, JalridexTelemetryManager>();
        services.AddSingleton<IMdssTelemetryManager, MdssTelemetryManager>();
        services.AddSingleton<ITraceService, TraceService>();
        services.AddSingleton<IMetricsService, MetricsService>();
    }
}
