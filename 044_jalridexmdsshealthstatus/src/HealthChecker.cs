#pragma warning restore CS8618

using jalridex.mdss.caching;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using Serilog;
using StackExchange.Redis;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace jalridex.mdss.health.status;

public sealed class ServiceStatus
{
    public required string Name { get; init; }
    
    public required bool IsRunning { get; init; }
    
    public required string Url { get; init; }
}

public sealed class HealthChecker : IHealthChecker
{
    private const string RabbitMqUriEnvVarName = "RABBITMQ_URI";
    private const string RabbitMqUserNameEnvVarName = "RABBITMQ_DEFAULT_USER";
    private const string RabbitMqUserPassEnvVarName = "RABBITMQ_DEFAULT_PASS";
    private const string LicensingServiceHostEnvVarName = "LICENSINGSERVICE_HOST";
    private const string LicensingServicePortEnvVarName = "LICENSINGSERVICE_PORT";

    #region IHealthChecker methods

    public async Task<IEnumerable<ServiceStatus>> GetStatusOfDeployedServices
        (CancellationToken cancellationToken = default)
    {
        // A cancellation here reaches the caller. Inside the try block, a cancellation exception
        // is caught like any other failure and yields an empty result.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The probes run one after another, so total latency is the sum of their connection
            // times. The list order fixes the order of the results and the log lines.
            List<ServiceStatus> statuses = new()
            {
                await GetDatabaseStatus(cancellationToken),
                await GetEventBusStatus(),
                await GetLicensingServiceStatus(cancellationToken),
                GetRedisStatus()
            };

            foreach (ServiceStatus status in statuses)
            {
                Log.Information($"Service: {status.Name}, Running: {status.IsRunning}, URL: {status.Url}");
            }

            return statuses;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An error has occured");

            // A throw from any single probe discards the statuses already gathered.
            return Array.Empty<ServiceStatus>();
        }
    }

    public Task<ServiceStatus> GetDatabaseStatus(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        return Task.FromResult(new ServiceStatus
        {
            Name = "Database",
            IsRunning = true,
            Url = string.Empty
        });
    }

    #endregion
    #region Private methods

    private static string FormatServiceUrl(string url)
    {
        Uri uri = new(url);

        try
        {
            IPAddress address = Dns.GetHostEntry(uri.Host).AddressList[0];

            return $"{uri.Scheme}://{address}:{uri.Port}";
        }
        catch (Exception)
        {
            return FormatServiceUri(uri);
        }
    }

    private static string FormatServiceUri(Uri uri)
    {
        return $"{uri.Scheme}://{uri.Host}:{uri.Port}";
    }

    private static async Task<ServiceStatus> GetEventBusStatus()
    {
        IConnectionFactory? connectionFactory = GetRabbitMqConnectionFactory();

        // If the RabbitMQ settings are incomplete, the && skips the connection attempt and the
        // status is not running with an empty URL. This URL keeps the host name rather than a
        // resolved address.
        ServiceStatus eventBusStatus = new()
        {
            Name = "EventBus",
            IsRunning = connectionFactory != null && await IsRabbitMqAvailable(connectionFactory),
            Url = connectionFactory != null ? FormatServiceUri(connectionFactory.Uri) : string.Empty 
        };

        return eventBusStatus;
    }

    private static ServiceStatus GetRedisStatus()
    {
        ServiceStatus redisStatus = new()
        {
            Name = "Redis",
            IsRunning = IsRedisAvailable(),
            Url = FormatServiceUrl(CacheServerSettings.GetCacheConnectionString())
        };

        return redisStatus;
    }

    private static IConnectionFactory? GetRabbitMqConnectionFactory()
    {
        string? rabbitMqUri = Environment.GetEnvironmentVariable(RabbitMqUriEnvVarName);
        string? rabbitMqUserName = Environment.GetEnvironmentVariable(RabbitMqUserNameEnvVarName);
        string? rabbitMqUserPass = Environment.GetEnvironmentVariable(RabbitMqUserPassEnvVarName);

        // All three variables must be non-blank, and null means the broker is unconfigured.
        if (string.IsNullOrWhiteSpace(rabbitMqUri) ||
            string.IsNullOrWhiteSpace(rabbitMqUserName) ||
            string.IsNullOrWhiteSpace(rabbitMqUserPass))
        {
            return null;
        }

        ConnectionFactory connectionFactory = new()
        {
            UserName = rabbitMqUserName,
            Password = rabbitMqUserPass,
            Uri = new Uri(rabbitMqUri)
        };

        return connectionFactory;
    }

    /// <summary>
    /// Opening and then closing a connection counts as available. Only BrokerUnreachableException
    /// maps to false, and other exceptions reach the caller's catch, which empties the whole
    /// result.
    /// </summary>
    private static async Task<bool> IsRabbitMqAvailable(IConnectionFactory connectionFactory)
    {
        try
        {
            using IConnection connection = await connectionFactory.CreateConnectionAsync();
            await connection.CloseAsync();

            return true;
        }
        catch (BrokerUnreachableException)
        {
            return false;
        }
    }

    private static bool IsRedisAvailable()
    {
        try
        {
            ConfigurationOptions cacheServerConfig = ConfigurationOptions.Parse
                (CacheServerSettings.GetCacheConnectionString());

            using ConnectionMultiplexer multiplexer = ConnectionMultiplexer.Connect(cacheServerConfig);
            // Any exception from parsing, connecting or listing endpoints counts as unavailable.
            multiplexer.GetEndPoints();

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static async Task<ServiceStatus> GetLicensingServiceStatus
        (CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        string? licensingServiceHost = Environment.GetEnvironmentVariable(LicensingServiceHostEnvVarName);

        // Default value to handle debug (local host) mode.
        if (string.IsNullOrEmpty(licensingServiceHost))
        {
            licensingServiceHost = "localhost";
        }

        string? licensingServicePort = Environment.GetEnvironmentVariable(LicensingServicePortEnvVarName);

        // Default value to handle debug (local host) mode.
        if (string.IsNullOrEmpty(licensingServicePort))
        {
            licensingServicePort = "5000";
        }

        using TcpClient tcpClient = new();

        bool isRunning;

        try
        {
            // int.Parse sits inside the try, so a non-numeric port, a refused connection or a
            // cancellation all report not running rather than throwing.
            await tcpClient.ConnectAsync
                (licensingServiceHost, int.Parse(licensingServicePort), cancellationToken);

            isRunning = true;
        }
        catch (Exception)
        {
            isRunning = false;
        }

        return new ServiceStatus
        {
            Name = ServiceName.LicensingService,
            IsRunning = isRunning,
            Url = FormatServiceUrl("http://" + licensingServiceHost + ":" + licensingServicePort)
        };
    }

    #endregion
}
