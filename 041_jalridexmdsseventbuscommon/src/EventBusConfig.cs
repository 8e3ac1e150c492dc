using System;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Provides configuration settings for an event bus, including the RabbitMQ URI, prefetch count and consumer
/// settings.
/// </summary>
/// <remarks>Use this class to centrally manage event bus configuration. The default prefetch count is 10, and
/// the maximum allowed prefetch count is 400. The settings are read from environment variables.</remarks>
public class EventBusConfig
{
    /// <summary>
    /// Together these bound the retry policy: no single wait exceeds 3 seconds and the whole
    /// sequence is capped at 5 minutes.
    /// </summary>
    private const ushort MaxRetryTimeoutMinutes = 5;
    private const ushort MaxRetryDelaySeconds = 3;
    private const ushort DefaultPrefetchCount = 10;
    /// <summary>
    /// Larger configured prefetch values are cut down to this value rather than rejected.
    /// </summary>
    public const ushort MaxPrefetchCount = 400;
    public const int MaxConsumerMultiplier = 10;
    public const int MaxRpcConsumerMultiplier = 50;
    private const int DefaultRpcConsumerMultiplier = 10;
    private const int DefaultConsumerConcurrency = 50;
    private const int DefaultRabbitMqPort = 5672;

    private const string RabbitMqHostEnvName = "RABBITMQ_HOST";
    private const string RabbitMqPortEnvName = "RABBITMQ_PORT";
    private const string RabbitMqUriEnvName = "RABBITMQ_URI";
    private const string RabbitMqConsumerMultiplierEnvName = "RABBITMQ_CONSUMER_MULTIPLIER";
    private const string RabbitMqRpcConsumerMultiplierEnvName = "RABBITMQ_RPC_CONSUMER_MULTIPLIER";
    private const string RabbitMqConsumerConcurrencyEnvName = "RABBITMQ_CONNECTION_CONSUMER_CONCURRENCY";

    /// <summary>
    /// Gets or sets the RabbitMQ connection string.
    /// </summary>
    public Uri RabbitMqUri { get; set; }

    /// <summary>
    /// Gets or sets the count of consumed messages the event handler receives.
    /// </summary>
    public ushort PrefetchCount { get; set; }

    /// <summary>
    /// Gets or sets the multiplier used to determine the effective number of consumers.
    /// Reads from RABBITMQ_CONSUMER_MULTIPLIER environment variable.
    /// The value should not exceed the maximum allowed (<see cref="MaxConsumerMultiplier"/>).
    /// </summary>
    public int ConsumerMultiplier { get; set; }
    /// <summary>
    /// Read from RABBITMQ_RPC_CONSUMER_MULTIPLIER, clamped to 1..50 and defaulting to 10 when the
    /// variable is unset or not an integer.
    /// </summary>
    public int RpcConsumerMultiplier { get; set; }

    /// <summary>
    /// Gets or sets the processing concurrency for each RabbitMQ consumer.
    /// A value greater than 1 allows a consumer to process multiple deliveries concurrently
    /// within the same connection and the same consumer instance.
    /// </summary>
    public int ConsumerConcurrency { get; set; }

    /// <summary>
    /// Gets the maximum delay between retry attempts.
    /// </summary>
    public TimeSpan MaxRetryDelay { get; } = TimeSpan.FromSeconds(MaxRetryDelaySeconds);

    /// <summary>
    /// Gets the maximum total duration allowed for the operation to complete.
    /// </summary>
    public TimeSpan MaxRetryTimeout { get; } = TimeSpan.FromMinutes(MaxRetryTimeoutMinutes);

    /// <summary>
    /// Initializes a new instance of the EventBusConfig class using settings from environment variables.
    /// </summary>
    /// <remarks>The configuration uses the default prefetch count.</remarks>
    public EventBusConfig()
    {
        // With no prefetch variable name given, the default of 10 is used as is and no environment
        // variable is read.
        PrefetchCount = DefaultPrefetchCount;
        RabbitMqUri = GetRabbitMqUri();
        ConsumerMultiplier = GetConsumerMultiplier();
        RpcConsumerMultiplier = GetRpcConsumerMultiplier();
        ConsumerConcurrency = GetDefaultConsumerConcurrency();
    }

    /// <summary>
    /// Initializes a new instance of the EventBusConfig class using settings from environment variables.
    /// </summary>
    /// <remarks>If the prefetch count variable cannot be found or parsed, the configuration will
    /// default to using the default prefetch service count</remarks>
    public EventBusConfig(string prefetchServiceCount)
    {
        // The argument is the name of an environment variable, not the count itself.
        PrefetchCount = GetPrefetchCount(prefetchServiceCount);
        RabbitMqUri = GetRabbitMqUri();
        ConsumerMultiplier = GetConsumerMultiplier();
        RpcConsumerMultiplier = GetRpcConsumerMultiplier();
        ConsumerConcurrency = GetDefaultConsumerConcurrency();
    }

    private static Uri GetRabbitMqUri()
    {
        // Check to see if a complete URI exists, if yes, use it directly
        var rabbitMqUri = Environment.GetEnvironmentVariable(RabbitMqUriEnvName);
        // A complete URI takes precedence, and RABBITMQ_HOST and RABBITMQ_PORT are then ignored. A
        // malformed value throws UriFormatException from the constructor.
        if (!string.IsNullOrWhiteSpace(rabbitMqUri))
            return new Uri(rabbitMqUri);

        var rabbitMqHost = Environment.GetEnvironmentVariable(RabbitMqHostEnvName);
        if (string.IsNullOrEmpty(rabbitMqHost))
        {
            rabbitMqHost = "localhost";
        }

        // An unset or non-numeric port falls back to 5672. A parsed value is used as is, without a
        // range check.
        if (!int.TryParse(Environment.GetEnvironmentVariable(RabbitMqPortEnvName), out var rabbitMqPort))
        {
            rabbitMqPort = DefaultRabbitMqPort;
        }

        return new Uri($"amqp://{rabbitMqHost}:{rabbitMqPort}");
    }

    private static int GetConsumerMultiplier()
    {
        var consumerMultiplier = Environment.GetEnvironmentVariable(RabbitMqConsumerMultiplierEnvName);

        if (!string.IsNullOrEmpty(consumerMultiplier))
        {
            return ParseConsumerMultiplier(consumerMultiplier);
        }

        // One consumer when the variable is unset, unlike the RPC multiplier, which defaults to
        // 10.
        return 1;
    }

    private static int ParseConsumerMultiplier(string consumerMultiplier)
    {
        if (int.TryParse(consumerMultiplier, out var consumerMultiplierResult))
        {
            // Only the upper bound is enforced here, so zero or a negative value passes through
            // unchanged.
            return IsConsumerMultiplierGreaterThanMaxConsumerMultiplier(consumerMultiplierResult);
        }

        return 1;
    }

    private static int GetRpcConsumerMultiplier()
    {
        var rpcConsumerMultiplier = Environment.GetEnvironmentVariable(RabbitMqRpcConsumerMultiplierEnvName);

        if (!string.IsNullOrEmpty(rpcConsumerMultiplier))
        {
            return ParseRpcConsumerMultiplier(rpcConsumerMultiplier);
        }

        return DefaultRpcConsumerMultiplier;
    }

    private static int ParseRpcConsumerMultiplier(string rpcConsumerMultiplier)
    {
        if (int.TryParse(rpcConsumerMultiplier, out var rpcConsumerMultiplierResult))
        {
            return Math.Clamp(rpcConsumerMultiplierResult, 1, MaxRpcConsumerMultiplier);
        }

        return DefaultRpcConsumerMultiplier;
    }

    private static int GetDefaultConsumerConcurrency()
    {
        var defaultConsumerConcurrency = Environment.GetEnvironmentVariable(RabbitMqConsumerConcurrencyEnvName);

        if (!string.IsNullOrEmpty(defaultConsumerConcurrency))
        {
            return ParseDefaultConsumerConcurrency(defaultConsumerConcurrency);
        }

        return DefaultConsumerConcurrency;
    }

    private static int ParseDefaultConsumerConcurrency(string defaultConsumerConcurrency)
    {
        if (int.TryParse(defaultConsumerConcurrency, out var defaultConsumerConcurrencyResult))
        {
            // The parsed value is not range-checked. The factory casts it to ushort, so a negative
            // value or one above 65535 wraps around.
            return defaultConsumerConcurrencyResult;
        }

        return DefaultConsumerConcurrency;
    }

    private static int IsConsumerMultiplierGreaterThanMaxConsumerMultiplier(int consumerMultiplierValue)
    {
        return consumerMultiplierValue <= MaxConsumerMultiplier ? consumerMultiplierValue : MaxConsumerMultiplier;
    }

    private static ushort GetPrefetchCount(string envPrefetchCount)
    {
        var prefetchServiceCount = Environment.GetEnvironmentVariable(envPrefetchCount);

        if (!string.IsNullOrEmpty(prefetchServiceCount))
        {
            return ParsePrefetchServiceCount(prefetchServiceCount);
        }

        return DefaultPrefetchCount;
    }

    private static ushort ParsePrefetchServiceCount(string prefetchServiceCount)
    {
        // Values outside 0..65535 fail the ushort parse and fall back to 10. Example: "1000" is
        // capped to 400, while "70000" becomes 10.
        if (ushort.TryParse(prefetchServiceCount, out var prefetchCountResult))
        {
            return IsPrefetchGreaterThanMaxPrefetchCount(prefetchCountResult);
        }

        return DefaultPrefetchCount;
    }

    private static ushort IsPrefetchGreaterThanMaxPrefetchCount(ushort prefetchResult)
    {
        return prefetchResult <= MaxPrefetchCount ? prefetchResult : MaxPrefetchCount;
    }
}
