/*
 * Opens a TCP listener on a free loopback port and points the licensing-service host and port
 * variables at it, so its check can only pass by probing the configured port. The broker settings
 * are given no password, so that check must report not running. All four services are still
 * reported by name, and the listener is stopped in finally even when an assertion fails.
 */
using System.Net;
using System.Net.Sockets;
using jalridex.mdss.health.status;
using Xunit;

namespace jalridex.mdss.health.status.Tests;

public class HealthCheckerTests
{
    [Fact]
    public async Task LicensingServiceIsProbedOnItsConfiguredPort_AndTheBrokerCheckNeedsAllItsCredentials()
    {
        var licensing = new TcpListener(IPAddress.Loopback, 0);
        licensing.Start();
        var port = ((IPEndPoint)licensing.LocalEndpoint).Port;
        Environment.SetEnvironmentVariable("LICENSINGSERVICE_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("LICENSINGSERVICE_PORT", port.ToString());
        Environment.SetEnvironmentVariable("RABBITMQ_URI", "amqp://127.0.0.1:5672/");
        Environment.SetEnvironmentVariable("RABBITMQ_DEFAULT_USER", "guest");
        // Null removes the variable, so the broker check lacks a credential and reports an empty
        // Url.
        Environment.SetEnvironmentVariable("RABBITMQ_DEFAULT_PASS", null);

        try
        {
            var statuses = (await new HealthChecker().GetStatusOfDeployedServices()).ToDictionary(s => s.Name);

            Assert.Equal(["Database", "EventBus", "LicensingService", "Redis"], statuses.Keys);
            Assert.True(statuses[ServiceName.LicensingService].IsRunning);
            Assert.Equal($"http://127.0.0.1:{port}", statuses[ServiceName.LicensingService].Url);
            Assert.False(statuses[ServiceName.EventBus].IsRunning);
            Assert.Equal(string.Empty, statuses[ServiceName.EventBus].Url);
        }
        finally
        {
            licensing.Stop();
        }
    }
}
