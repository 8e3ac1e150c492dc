/*
 * Hosts the terraform service as a console application that stops on Ctrl+C or a termination
 * signal. Main builds a generic host with the services that ConfigureServices registers. It adds
 * the hosted service that starts event handling, then runs until shutdown.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.eventbus;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace jalridex.mdcs.terraform.service;

internal static class Program
{
    public static async Task Main()
    {
        using var host = new HostBuilder()
            .ConfigureServices((_, services) =>
            {
                ConfigureServices(services);
                services.AddHostedService<TerraformServiceHostedService>();
            })
            .UseConsoleLifetime()
            .Build();

        await host.RunAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Every service is a singleton, so the event bus, database, providers and factories are shared
    /// by all handlers. This method registers only dependencies; the hosted service is added
    /// separately in Main.
    /// </summary>
    internal static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEventBusFactory, EventBusFactory>();
        services.AddSingleton<IEventBusService, EventBusService>();
        services.AddSingleton<IManagedAesFactory, ManagedAesFactory>();
        services.AddSingleton<ITerraformDatabase>(_ => new TerraformDatabase());
        services.AddSingleton<ITerraformScriptProvider, TerraformScriptProvider>();
        services.AddSingleton<ITerraformStateFileProvider, TerraformStateFileProvider>();
        // The factory gets no path, so the executable comes from TERRAFORM_PATH or falls back to
        // "terraform".
        services.AddSingleton<ITerraformProcessFactory>(provider => new TerraformProcessFactory(provider.GetRequiredService<IManagedAesFactory>()));
        services.AddSingleton<ITerraformScriptRunnerService, TerraformScriptRunnerService>();
        services.AddSingleton<IEventBridgeDeployTerraformScriptFactory, EventBridgeDeployTerraformScriptFactory>();
        services.AddSingleton<IEventBridgeTerraformService, EventBridgeTerraformService>();
    }
}
