using System.Net;
using System.Net.Sockets;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Moq;
using Xunit;

namespace jalridex.mdcs.scanning.Tests;

/// <summary>
/// The scanning engine stand-in (stubs/ScanEngine) on a free loopback port, and the scanning
/// library's handlers wired as a service would wire them.
/// </summary>
public sealed class EngineFixture : IAsyncLifetime
{
    public string Url { get; } = $"http://127.0.0.1:{FreePort()}";

    /// <summary>
    /// A loopback address where nothing listens.
    /// </summary>
    public string UnreachableUrl { get; } = $"http://127.0.0.1:{FreePort()}";

    public IServiceProvider Services { get; }

    public EngineFixture()
    {
        var tenant = new Mock<IEventBusTenantProvider>();
        tenant.SetupGet(t => t.TenantId).Returns("tenant");
        var services = new ServiceCollection();
        services.AddMdssHttpClient();
        services.AddHttpClient(HttpClientName.UploadClient);
        services.AddSingleton(tenant.Object);
        services.AddSingleton(Mock.Of<ICacheServiceFactory>());
        services.AddSingleton<IRestClientFactory>(new RestClientFactory(new HttpClientHandlerFactory()));
        services.AddSingleton<IScanFactory, ScanFactory>();
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssemblies([.. ScanningInstancesMediatRAssemblies.Assemblies]));
        Services = services.BuildServiceProvider();
    }

    public IMediator Mediator => Services.GetRequiredService<IMediator>();

    public async Task InitializeAsync()
    {
        _ = Task.Run(() => ScanEngine.Program.Main([new Uri(Url).Port.ToString()]));
        using var client = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                (await client.GetAsync($"{Url}/apiversion")).EnsureSuccessStatusCode();
                return;
            }
            catch (HttpRequestException)
            {
                await Task.Delay(100);
            }
        }
        throw new InvalidOperationException("The scanning engine stand-in did not start");
    }

    public Task DisposeAsync() => Task.CompletedTask;

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}

[CollectionDefinition(nameof(EngineCollection))]
public sealed class EngineCollection : ICollectionFixture<EngineFixture>;
