/*
 * Sets up OpenTelemetry export of traces and metrics from configuration objects that list
 * collectors, each with a metric endpoint and a trace endpoint. Reconfigure builds a provider
 * builder that listens to one named source or meter and adds one OTLP exporter per endpoint with a
 * non-blank URL. Enable then builds and stores that provider and sets the enabled flag on the
 * wrapped ActivitySource or Meter. DisableTelemetry flushes, disposes and clears both providers
 * and both flags under a shared lock, and Dispose calls it. EmptyScope is a span wrapper whose
 * members do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Net.Http;
using OpenTelemetry;
using OpenTelemetry.Context.Propagation;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;

// ReSharper disable once CheckNamespace - An exception to our standard namespaces because it represents a bundled vendor package
namespace jalridex.optel;

#region Optel Core Components

[Serializable]
[ExcludeFromCodeCoverage(
    Justification = "Configuration data transfer object with no testable logic.")]
public sealed class TelemetryConfig
{
    /// Enables OpenTelemetry if true. A configuration setting.
    public required bool IsEnabled { get; init; }

    /// Enables auto-instrumentation.
    public required bool AutoInstrumentation { get; init; }

    /// Endpoints which will be applied as OpenTelemetry collectors. An array of configurations.
    public required IReadOnlyCollection<OptelCollector> OptelCollectors { get; init; }
}

public enum OptelCollectorEndpointProtocol
{
    GRPC,
    HTTP
}

/// <summary>
/// The manager checks the two endpoints separately, so a collector with a blank TraceEndpoint URL
/// still exports metrics.
/// </summary>
public sealed class OptelCollector
{
    /// An optel endpoint configuration for collecting Metrics.
    public required OptelCollectorEndpoint MetricEndpoint { get; init; }

    /// An optel endpoint configuration for collecting Activity traces/spans.
    public required OptelCollectorEndpoint TraceEndpoint { get; init; }
}

/// <summary>
/// EndpointUrl goes into new Uri, so it must be an absolute URI. Null, empty or whitespace URLs are
/// skipped rather than causing an error.
/// </summary>
public sealed class OptelCollectorEndpoint
{
    /// The HTTP destination, eg https://localhost:4317
    public required string EndpointUrl { get; init; }

    /// An optional API key used to access the destination.
    public string? EndpointApiKey { get; init; }

    /// The protocol used (GRPC or HTTP); support for this depends upon the target destination.
    public required OptelCollectorEndpointProtocol Protocol { get; init; }
}

#endregion




#region MetaDefender Service Consumer (Base Types)

/// <summary>
/// Calls go in pairs: Reconfigure returns a builder and changes no manager state, then Enable
/// builds and keeps the provider. DisableTelemetry undoes both kinds.
/// </summary>
public interface IJalridexTelemetryManager : IDisposable
{
    void DisableTelemetry();

    TracerProviderBuilder ReconfigureTracing(IEnumerable<OptelCollector> otlpEndpoints, ResourceBuilder resourceBuilder);

    void EnableTracing(TracerProviderBuilder tracerProviderBuilder);

    MeterProviderBuilder ReconfigureMetrics(IEnumerable<OptelCollector> otlpEndpoints, ResourceBuilder resourceBuilder);

    void EnableMetrics(MeterProviderBuilder meterProviderBuilder);
}

public interface IJalridexTraceService
{
    public IOptelActivitySource OptelTrace { get; init; }
}

public interface IJalridexMetricsService
{
    public IOptelMeter OptelMeter { get; init; }
}

public sealed class JalridexTelemetryManager : IJalridexTelemetryManager
{
    /// <summary>
    /// Serializes provider assignment and teardown, so DisableTelemetry and Enable never work on a
    /// provider field at the same time. Reconfigure does not take the lock because it reads no
    /// mutable fields.
    /// </summary>
    private readonly object _lock = new();
    public IOptelActivitySource OptelActivitySource { get; }
    public IOptelMeter OptelMeter { get; }
    private TracerProvider? _tracerProvider;
    private MeterProvider? _meterProvider;
    
    public JalridexTelemetryManager(IOptelMeter meter, IOptelActivitySource activitySource)
    {
        OptelMeter = meter;
        OptelActivitySource = activitySource;
        // These are process-wide settings: every Activity created afterwards gets a W3C id, even
        // under a parent with another format. Each new manager repeats these global assignments.
        Activity.DefaultIdFormat = ActivityIdFormat.W3C;
        Activity.ForceDefaultIdFormat = true;
        Sdk.SetDefaultTextMapPropagator(new TraceContextPropagator());
    }

    public void DisableTelemetry()
    {
        lock (_lock)
        {
            // Flushing before disposal exports any spans and metric points still buffered. Nulling
            // the fields makes a second call, such as Dispose after DisableTelemetry, skip them.
            _tracerProvider?.ForceFlush();
            _meterProvider?.ForceFlush();
            _meterProvider?.Dispose();
            _meterProvider = null;
            _tracerProvider?.Dispose();
            _tracerProvider = null;
            // Only the flags are cleared; the ActivitySource and Meter are not disposed, so a
            // later Enable can reuse them.
            OptelActivitySource.Disable();
            OptelMeter.Disable();
        }
    }

    public TracerProviderBuilder ReconfigureTracing(IEnumerable<OptelCollector> otlpEndpoints, ResourceBuilder resourceBuilder)
    {
        // The provider subscribes only to this source's name, so activities from any other
        // ActivitySource are not exported.
        var activitySourceName = OptelActivitySource.GetActivitySource().Name;

        var tracerProviderBuilder = Sdk.CreateTracerProviderBuilder()
            .SetResourceBuilder(resourceBuilder)
            .AddSource(activitySourceName);
        
        // The null check also covers a missing TraceEndpoint. If no endpoint passes, the builder
        // has no exporter.
        var traceCollectors = otlpEndpoints
            .Where(e => !string.IsNullOrWhiteSpace(e.TraceEndpoint?.EndpointUrl))
            .Select(e => e.TraceEndpoint);
        
        foreach (var traceEndpoint in traceCollectors)
        {
            // Every endpoint gets its own exporter, so two collectors each receive the same spans.
            tracerProviderBuilder = tracerProviderBuilder.AddOtlpExporter(opt =>
            {
                opt.Endpoint = new Uri(traceEndpoint.EndpointUrl);
                opt.Protocol = GetOtlpExportProtocol(traceEndpoint.Protocol);
                // With a null ActivityHeadersPropagator, the exporter's own requests carry no
                // injected trace headers. Connections are recycled after five minutes, so changes
                // in DNS take effect.
                opt.HttpClientFactory = () => new HttpClient(new SocketsHttpHandler
                {
                    ActivityHeadersPropagator = null,
                    PooledConnectionLifetime = TimeSpan.FromMinutes(5)
                });
                if (!string.IsNullOrWhiteSpace(traceEndpoint.EndpointApiKey))
                {
                    // Headers takes key=value pairs, and here a single api-key header carries the
                    // endpoint's key.
                    opt.Headers = $"api-key={traceEndpoint.EndpointApiKey}";
                }
            });
        }

        return tracerProviderBuilder;
    }
    
    public void EnableTracing(TracerProviderBuilder tracerProviderBuilder)
    {
        lock (_lock)
        {
            OptelActivitySource.Enable();
            // Build starts the provider listening. It is kept so DisableTelemetry can flush and
            // dispose it.
            _tracerProvider = tracerProviderBuilder.Build();
        }
    }

    public MeterProviderBuilder ReconfigureMetrics(IEnumerable<OptelCollector> otlpEndpoints, ResourceBuilder resourceBuilder)
    {
        var meterName = OptelMeter.GetMeter().Name;

        var meterProviderBuilder = Sdk.CreateMeterProviderBuilder()
            .SetResourceBuilder(resourceBuilder)
            .AddMeter(meterName);
        
        // Same filtering as tracing, but on MetricEndpoint, and the provider subscribes only to
        // this meter's name.
        var metricCollectors = otlpEndpoints
            .Where(e => !string.IsNullOrWhiteSpace(e.MetricEndpoint?.EndpointUrl))
            .Select(e => e.MetricEndpoint);
        
        foreach (var metricEndpoint in metricCollectors)
        {
            meterProviderBuilder = meterProviderBuilder.AddOtlpExporter(opt =>
            {
                opt.Endpoint = new Uri(metricEndpoint.EndpointUrl);
                opt.Protocol = GetOtlpExportProtocol(metricEndpoint.Protocol);
                opt.HttpClientFactory = () => new HttpClient(new SocketsHttpHandler
                {
                    ActivityHeadersPropagator = null,
                    PooledConnectionLifetime = TimeSpan.FromMinutes(5)
                });
                if (!string.IsNullOrWhiteSpace(metricEndpoint.EndpointApiKey))
                {
                    opt.Headers = $"api-key={metricEndpoint.EndpointApiKey}";
                }
            });
        }

        return meterProviderBuilder;
    }
    
    public void EnableMetrics(MeterProviderBuilder meterProviderBuilder)
    {
        lock (_lock)
        {
            OptelMeter.Enable();
            _meterProvider = meterProviderBuilder.Build();
        }
    }

    public void Dispose()
    {
        // Only the providers are torn down; the injected meter and activity source stay alive and
        // remain their owner's to dispose.
        DisableTelemetry();
        GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Maps GRPC to Grpc and HTTP to HttpProtobuf. Any other value, such as
    /// (OptelCollectorEndpointProtocol)2, throws ArgumentOutOfRangeException when the exporter
    /// options are configured.
    /// </summary>
    private static OtlpExportProtocol GetOtlpExportProtocol(OptelCollectorEndpointProtocol protocol) =>
        protocol switch
        {
            OptelCollectorEndpointProtocol.GRPC => OtlpExportProtocol.Grpc,
            OptelCollectorEndpointProtocol.HTTP => OtlpExportProtocol.HttpProtobuf,
            _ => throw new ArgumentOutOfRangeException(nameof(protocol), protocol, "Unsupported OTLP export protocol.")
        };
}

/// <summary>
/// Enable and Disable change only the boolean that IsTelemetryEnabled returns; the wrapped Meter
/// behaves the same either way.
/// </summary>
public sealed class OptelMeter : IOptelMeter
{
    private readonly Meter _instance;
    private bool _isEnabled;

    public OptelMeter(string meterName)
    {
        _instance = new Meter(meterName);
    }

    public Meter GetMeter()
    {
        return _instance;
    }

    public void Disable()
    {
        _isEnabled = false;
    }

    public void Enable()
    {
        _isEnabled = true;
    }

    public bool IsTelemetryEnabled()
    {
        return _isEnabled;
    }

    public void Dispose()
    {
        Disable();
        // Disposing the Meter stops its instruments from reporting to listeners, so the wrapper
        // cannot be used after this.
        _instance.Dispose();
        GC.SuppressFinalize(this);
    }
}

public interface IOptelMeter : IDisposable
{
    void Enable();
    void Disable();
    Meter GetMeter();
    bool IsTelemetryEnabled();
}

/// <summary>
/// This has the same shape as OptelMeter: the flag is only read through IsTelemetryEnabled and does
/// not gate StartActivity on the wrapped source.
/// </summary>
public sealed class OptelActivitySource : IOptelActivitySource
{
    private readonly ActivitySource _instance;
    private bool _isEnabled;

    public OptelActivitySource(string activitySourceName)
    {
        _instance = new ActivitySource(activitySourceName);
    }

    public ActivitySource GetActivitySource()
    {
        return _instance;
    }

    public void Disable()
    {
        _isEnabled = false;
    }

    public void Enable()
    {
        _isEnabled = true;
    }

    public bool IsTelemetryEnabled()
    {
        return _isEnabled;
    }

    public void Dispose()
    {
        Disable();
        // Disposing the source detaches its listeners, so activities started from it afterwards
        // are not recorded.
        _instance.Dispose();
        GC.SuppressFinalize(this);
    }
}

public interface IOptelActivitySource : IDisposable
{
    void Enable();
    void Disable();
    ActivitySource GetActivitySource();
    bool IsTelemetryEnabled();
}

/// <summary>
/// Every member is empty, so this wrapper can be returned and disposed anywhere a span wrapper is
/// required without recording anything.
/// </summary>
public sealed class EmptyScope : ITelemetrySpanWrapper
{
    public void AddAttribute(string key, object value)
    { } 

    public void AddEvent(string eventName, params (string key, object value)[] attributes)
    { }

    public void Dispose()
    { }
}

public interface ITelemetrySpanWrapper : IDisposable
{
    void AddAttribute(string key, object value);

    /// <summary>
    /// Attributes are passed as (key, value) tuples, for example AddEvent("retry", ("attempt", 2)).
    /// </summary>
    void AddEvent(string eventName, params (string key, object value)[] attributes);
}

#endregion
