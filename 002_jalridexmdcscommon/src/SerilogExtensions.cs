/*
 * Sets up Serilog for a host and supplies a console bootstrap logger for use before the host is
 * built. Host logging reads its settings from configuration, adds a Namespace property carrying
 * the service name plus several enrichers, and only in a dev or Development environment with a
 * collector endpoint set does it also send events to an OpenTelemetry collector.
 */
using System;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Sinks.OpenTelemetry;

namespace jalridex.mdcs.common;

public static class SerilogExtensions
{
    public static IHostBuilder ConfigureSerilog(this IHostBuilder builder, string serviceName)
    {
        try
        {
            builder.UseSerilog((builderContext, loggerConfiguration) =>
            {
                var loggerConfig = loggerConfiguration
                    .ReadFrom.Configuration(builderContext.Configuration)
                    .Enrich.WithProperty("Namespace", serviceName)
                    .Enrich.With<ActivityEnricher>()
                    .Enrich.With<UtcTimestampEnricher>()
                    .Enrich.With<ProtectAgainstLogInjectionEnricher>();

                var endpoint = Environment.GetEnvironmentVariable("OPTEL_COLLECTOR_ENDPOINT");
                var environment = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT");

                // The match is exact and case-sensitive: only "dev" or "Development" qualifies.
                if (environment is "dev" or "Development")
                {
                    if (!string.IsNullOrWhiteSpace(endpoint))
                    {
                        // Defaults to gRPC; only a case-insensitive "Http" selects HTTP protobuf,
                        // and any other value also falls back to gRPC.
                        var protocolString = Environment.GetEnvironmentVariable("OPTEL_COLLECTOR_PROTOCOL") ?? "Grpc";
                        var protocol = protocolString.Equals("Http", StringComparison.OrdinalIgnoreCase)
                            ? OtlpProtocol.HttpProtobuf
                            : OtlpProtocol.Grpc;

                        // The chained filter drops every event whose SourceContext mentions
                        // System.Net.Http.HttpClient from the whole logger, not just from this
                        // sink.
                        loggerConfig.WriteTo.OpenTelemetry(options =>
                            {
                                options.Endpoint = endpoint;
                                options.Protocol = protocol;
                                // Activity header propagation is turned off on this handler, so
                                // the exporter's own requests carry no trace headers.
                                options.HttpMessageHandler = new
                                    System.Net.Http.SocketsHttpHandler
                                    {
                                        ActivityHeadersPropagator = null
                                    } ;
                            })
                            .Filter.ByExcluding(logEvent =>
                                logEvent.Properties.ContainsKey("SourceContext") &&
                                logEvent.Properties["SourceContext"].ToString()
                                    .Contains("System.Net.Http.HttpClient", StringComparison.OrdinalIgnoreCase));
                        // Returning here skips the informational message below.
                        return;
                    }
                }

                Log.Information(
                    "OPTEL_COLLECTOR_ENDPOINT is not set. Skipping OpenTelemetry Structured logging configuration.");
            });
        }
        catch (Exception e)
        {
            Log.Error(e, "Log configuration file is invalid");
        }

        return builder;
    }

    public static Serilog.Extensions.Hosting.ReloadableLogger CreateDefaultBootstrapLogger(
        this LoggerConfiguration loggerConfiguration)
    {
        // Microsoft-namespace events below Information are suppressed; the console writes every
        // level with a template that includes the Namespace property.
        return loggerConfiguration.MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Information)
            .Enrich.FromLogContext()
            .WriteTo
            .Console(Serilog.Events.LogEventLevel.Verbose, "[{Timestamp:u}] [{Level}] {Namespace}: {Message:lj}{NewLine}{Exception}")
            .CreateBootstrapLogger();
    }
}
