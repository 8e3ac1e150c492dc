/*
 * Checks the telemetry naming and version rules, then builds the real registration from
 * AddMdssTelemetry to see that IMdssTelemetryManager.Reconfigure switches tracing and metrics at
 * run time. The deployment id is set on IDeploymentProvider before any span starts, because the
 * span is expected to carry it as a tag. Both runtime tests build their own provider, so the
 * telemetry state of one does not reach the other through DI.
 */
using System.Diagnostics;
using System.Diagnostics.Metrics;
using jalridex.mdcs.common;
using jalridex.optel;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdss.optel.Tests;

public class OptelTests
{
    [Fact]
    public void Names_AreLowercased_BlankGetsTheDefault_AndInvalidCharactersThrow()
    {
        // Uppercase letters are lowered while hyphens and dots are kept; a blank name becomes
        // UnknownService.
        Assert.Equal("my-service.api", NamingRules.EnsureValidServiceNameFormat("My-Service.API"));
        Assert.Equal("UnknownService", NamingRules.EnsureValidServiceNameFormat(" "));
        // A space is rejected in a meter name.
        Assert.Throws<ArgumentException>(() => NamingRules.EnsureValidMeterNameFormat("my meter"));
    }

    [Fact]
    public void Version_TakesOneToFourNumbers_AndBlankGetsTheDefault()
    {
        // Four dot-separated numbers pass unchanged, five throw, and an empty string becomes
        // 1.0.0.
        Assert.Equal("1.2.3.4", VersionFormatValidator.EnsureValidVersionFormat("1.2.3.4"));
        Assert.Equal("1.0.0", VersionFormatValidator.EnsureValidVersionFormat(""));
        Assert.Throws<ArgumentException>(() => VersionFormatValidator.EnsureValidVersionFormat("1.2.3.4.5"));
    }

    [Fact]
    public void Reconfigure_TurnsSpansOnWithTheDeploymentId_AndOffAgain()
    {
        var services = new ServiceCollection();
        services.AddMdssTelemetry();
        using var provider = services.BuildServiceProvider();
        provider.GetRequiredService<IDeploymentProvider>().SetDeploymentId("deployment-1");
        var manager = provider.GetRequiredService<IMdssTelemetryManager>();
        var traces = provider.GetRequiredService<ITraceService>();
        var endpoint = new OptelCollectorEndpoint { EndpointUrl = "http://127.0.0.1:4318", Protocol = OptelCollectorEndpointProtocol.HTTP };
        OptelCollector[] collectors = [new OptelCollector { TraceEndpoint = endpoint, MetricEndpoint = endpoint }];

        manager.Reconfigure(new TelemetryConfig { IsEnabled = true, AutoInstrumentation = true, OptelCollectors = collectors });
        // With tracing on, the span is a TracingWrapper, and while it is open Activity.Current
        // carries the deployment id tag.
        using (var span = traces.StartActiveSpan("operation"))
        {
            Assert.IsType<TracingWrapper>(span);
            Assert.Equal("deployment-1", Activity.Current?.GetTagItem("client.deployment.id"));
        }

        // Turning telemetry off makes StartActiveSpan hand back EmptyScope.
        manager.Reconfigure(new TelemetryConfig { IsEnabled = false, AutoInstrumentation = false, OptelCollectors = collectors });
        Assert.IsType<EmptyScope>(traces.StartActiveSpan("operation"));
    }

    [Fact]
    public void ScanningQueueSize_GoesBackDownWhenAFileLeavesTheQueue()
    {
        var services = new ServiceCollection();
        services.AddMdssTelemetry();
        using var provider = services.BuildServiceProvider();
        var endpoint = new OptelCollectorEndpoint { EndpointUrl = "http://127.0.0.1:4318", Protocol = OptelCollectorEndpointProtocol.HTTP };
        provider.GetRequiredService<IMdssTelemetryManager>().Reconfigure(new TelemetryConfig
            { IsEnabled = true, AutoInstrumentation = false, OptelCollectors = [new OptelCollector { TraceEndpoint = endpoint, MetricEndpoint = endpoint }] });
        var queueSize = 0;
        using var listener = new MeterListener();
        // Only instruments whose names start with scanning_process_queue are enabled, so other
        // metrics cannot change the sum.
        listener.InstrumentPublished = (instrument, l) =>
        {
            if (instrument.Name.StartsWith("scanning_process_queue")) l.EnableMeasurementEvents(instrument);
        };
        // Every int measurement is added to queueSize, so adding a file and removing it must
        // cancel out, for example +1 then -1 giving 0.
        listener.SetMeasurementEventCallback<int>((_, value, _, _) => queueSize += value);
        listener.Start();
        var metrics = provider.GetRequiredService<IMetricsService>();

        metrics.FileAddedInScanningProcessQueue();
        metrics.FileRemovedFromScanningProcessQueue(DateTime.UtcNow);

        Assert.Equal(0, queueSize);
    }
}
