/*
 * Rebuilds the tracer provider from the collector settings. When auto-instrumentation is on, it
 * first attaches HTTP client, ASP.NET Core, EF Core, gRPC client, Npgsql and RabbitMQ publisher
 * and subscriber sources, then enables tracing.
 */
using jalridex.optel;
using Npgsql;
using OpenTelemetry.Trace;
using RabbitMQ.Client;

namespace jalridex.mdss.optel;

public sealed partial class MdssTelemetryManager
{
    private void ReconfigureTracing(TelemetryConfig telemetryConfig)
    {
        var tracerProvider = _jalridexTelemetryManager.ReconfigureTracing(telemetryConfig.OptelCollectors, _resourceBuilder);

        if (telemetryConfig.AutoInstrumentation)
        {
            tracerProvider
                .AddHttpClientInstrumentation(ConfigureHttpClientTracing)
                .AddAspNetCoreInstrumentation(ConfigureAspNetCoreTracing)
                .AddEntityFrameworkCoreInstrumentation()
                .AddGrpcClientInstrumentation()
                .AddNpgsql()
                .AddSource(RabbitMQActivitySource.PublisherSourceName, RabbitMQActivitySource.SubscriberSourceName);

            // Redis is traced only when a connection multiplexer was supplied.
            if (_connectionMultiplexer is not null)
            {
                tracerProvider.AddRedisInstrumentation(_connectionMultiplexer);
            }
        }

        // Tracing is enabled only after every instrumentation is attached.
        _jalridexTelemetryManager.EnableTracing(tracerProvider);
    }
}
