using System.Reflection;
using jalridex.mdss.discovery.box.service.Tests;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdss.discovery.Tests;

/// <summary>
/// Cancel on ScanStopped through a worker's own registrations (its Program's Configure* methods) with the bus replaced by a
/// recorder; shared by the Alibaba, Azure Files, Google Cloud and OneDrive worker tests (each names its assembly and the
/// services its Main registers outside Configure*).
/// </summary>
public abstract class ScanStoppedTests(Assembly worker, params string[] registeredInMain)
{
    [Fact]
    public async Task Scan_stopped_cancels_the_running_discoveries_of_that_scan_only()
    {
        var bus = new RecordingEventBus();
        var services = new ServiceCollection();
        var program = worker.GetTypes().Single(t => t.Name == "Program");
        foreach (var configure in program.GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                     .Where(m => m.Name.StartsWith("Configure") && m.GetParameters() is [{ ParameterType: var p }] && p == typeof(IServiceCollection)))
            configure.Invoke(null, [services]);
        foreach (var name in registeredInMain)
            services.AddTransient(worker.GetTypes().Concat(typeof(IDiscoveryService).Assembly.GetTypes()).Single(t => t.Name == "I" + name),
                worker.GetTypes().Single(t => t.Name == name));
        services.AddSingleton<IEventBusService>(bus).AddSingleton<IEventBusServiceWithPresignedUrlSupport>(bus);
        await using var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<IDiscoveryService>().OnStarted();
        var cancellation = provider.GetRequiredService<ICancellationEventHandler>();
        var running = cancellation.RegisterCancellationToken(Guid.NewGuid(), "scan1");
        var other = cancellation.RegisterCancellationToken(Guid.NewGuid(), "scan2");

        await bus.ScanStopped(new ScanStoppedEvent { TenantId = null, ScanId = "scan1" }, default);

        Assert.True(running.IsCancellationRequested);
        Assert.False(other.IsCancellationRequested);
    }
}
