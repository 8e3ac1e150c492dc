/*
 * Applies a TelemetryConfig by switching telemetry off and then, when collectors are configured,
 * rebuilding tracing and metrics through the wrapped IJalridexTelemetryManager. The resource and
 * the calling namespace are both captured once, in the constructor. The HTTP client and ASP.NET
 * Core enrichment callbacks write that namespace as the service.name tag.
 */
using OpenTelemetry.Exporter;
using jalridex.optel;
using OpenTelemetry.Instrumentation.AspNetCore;
using OpenTelemetry.Instrumentation.EntityFrameworkCore;
using OpenTelemetry.Instrumentation.GrpcNetClient;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Instrumentation.Runtime;
using OpenTelemetry.Instrumentation.StackExchangeRedis;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Serilog;
using System.Runtime.ExceptionServices;
using Npgsql;
using StackExchange.Redis;

namespace jalridex.mdss.optel;

public sealed partial class MdssTelemetryManager : IMdssTelemetryManager, IDisposable
{
    private readonly IJalridexTelemetryManager _jalridexTelemetryManager;
    /// <summary>
    /// Optional; it stays null when no IConnectionMultiplexer is registered, because the
    /// constructor parameter defaults to null.
    /// </summary>
    private readonly IConnectionMultiplexer? _connectionMultiplexer;
    private readonly ResourceBuilder _resourceBuilder;
    private readonly string _callingNamespace;

    public MdssTelemetryManager(
        IJalridexTelemetryManager jalridexTelemetryManager,
        IConnectionMultiplexer? connectionMultiplexer = null)
    {
        _jalridexTelemetryManager = jalridexTelemetryManager;
        _connectionMultiplexer = connectionMultiplexer;
        _resourceBuilder = MdssResources.GetResourceBuilder();
        // Both stack walks start from this constructor, so they see the same caller chain.
        _callingNamespace = MdssResources.GetCallingNamespace();
    }

    public void Reconfigure(TelemetryConfig telemetryConfig)
    {
        if (telemetryConfig.IsEnabled)
        {
            // Telemetry is always switched off first, so a config with no collectors leaves it
            // disabled rather than keeping the old exporters.
            _jalridexTelemetryManager.DisableTelemetry();

            if (telemetryConfig.OptelCollectors.Count <= 0)
            {
                Log.Warning("No OTLP endpoints configured — telemetry will not be exported.");
                return;
            }

            ReconfigureTracing(telemetryConfig);
            ReconfigureMetrics(telemetryConfig);

            Log.Information("Telemetry was enabled.");
        }
        else
        {
            _jalridexTelemetryManager.DisableTelemetry();
            Log.Information("Telemetry was disabled.");
        }
    }

    private void ReconfigureMetrics(TelemetryConfig telemetryConfig)
    {
        var metricsProvider = _jalridexTelemetryManager.ReconfigureMetrics(telemetryConfig.OptelCollectors, _resourceBuilder);

        if (telemetryConfig.AutoInstrumentation)
        {
            // Extra instrumentation is attached only when AutoInstrumentation is set, and before
            // the value is handed to EnableMetrics.
            metricsProvider
                .AddHttpClientInstrumentation()
                .AddAspNetCoreInstrumentation()
                .AddRuntimeInstrumentation()
                .AddNpgsqlInstrumentation();
        }

        _jalridexTelemetryManager.EnableMetrics(metricsProvider);
    }

    private void ConfigureHttpClientTracing(HttpClientTraceInstrumentationOptions options)
    {
        // Assigning these delegates replaces any set earlier on the options; both the request and
        // the response callbacks overwrite service.name with the cached calling namespace.
        options.EnrichWithHttpRequestMessage = (activity, _) =>
        {
            activity.SetTag("service.name", _callingNamespace);
        };

        options.EnrichWithHttpResponseMessage = (activity, _) =>
        {
            activity.SetTag("service.name", _callingNamespace);
        };

        options.EnrichWithException = (activity, exception) =>
        {
            // Records the exception's stack trace text as a tag on the failing activity.
            activity.SetTag("stackTrace", exception.StackTrace);
        };
    }

    private void ConfigureAspNetCoreTracing(AspNetCoreTraceInstrumentationOptions options)
    {
        options.EnrichWithHttpRequest = (activity, _) =>
        {
            activity.SetTag("service.name", _callingNamespace);
        };

        options.EnrichWithHttpResponse = (activity, _) =>
        {
            activity.SetTag("service.name", _callingNamespace);
        };
    }

    public void Dispose()
    {
        // Only the wrapped manager is disposed here.
        _jalridexTelemetryManager.Dispose();
    }
}
