using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Provides static access to environment variable configurations for the event bus.
/// </summary>
/// <remarks>
/// This class is excluded from code coverage as it consists solely of static environment variable reads
/// which cannot be meaningfully unit tested without affecting test isolation.
/// </remarks>
[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
public static class EnvironmentVariable
{
    /// <summary>
    /// Specifies the environment variable name for the RabbitMQ RPC long timeout (in seconds).
    /// </summary>
    private const string RabbitMqRpcLongTimeoutEnvName = "RABBITMQ_RPC_LONG_TIMEOUT";
    
    /// <summary>
    /// Specifies the environment variable name for multi-tenant enable flag.
    /// </summary>
    private const string MultiTenantEnabledEnvName = "MULTI_TENANT_ENABLED";

    /// <summary>
    /// Specifies the default timeout value (in seconds) for RabbitMQ RPC long operations.
    /// </summary>
    private const int DefaultRabbitMqRpcLongTimeout = 5;
    
    /// <summary>
    /// Specifies the default value for multi-tenant enable flag.
    /// </summary>
    private const bool DefaultMultiTenantEnabled = false;

    /// <summary>
    /// Gets the timeout value for RabbitMQ RPC long operations.
    /// </summary>
    public static int RabbitMqRpcLongTimeout { get; }
    
    /// <summary>
    /// Gets whether multi-tenant mode is enabled.
    /// </summary>
    public static bool MultiTenantEnabled { get; }

    /// <summary>
    /// Initializes static members of the <see cref="EnvironmentVariable"/> class.
    /// </summary>
    static EnvironmentVariable()
    {
        // Both values are read once, the first time this class is used. Changing the environment
        // later in the process has no effect.
        RabbitMqRpcLongTimeout = GetRabbitMqRpcLongTimeoutEnv();
        MultiTenantEnabled = GetMultiTenantEnabled();
    }

    /// <summary>
    /// Retrieves the configured RabbitMQ RPC long timeout value from environment variables.
    /// </summary>
    /// <returns>The timeout value, or the default if not configured or invalid.</returns>
    private static int GetRabbitMqRpcLongTimeoutEnv()
    {
        string? mqRpcLongTimeoutStr = Environment.GetEnvironmentVariable(RabbitMqRpcLongTimeoutEnvName);

        if (string.IsNullOrWhiteSpace(mqRpcLongTimeoutStr))
        {
            return DefaultRabbitMqRpcLongTimeout;
        }

        // Any value that int.TryParse accepts is returned as is, including zero, negatives and
        // padded text such as " 30 ". "30s" or a number beyond int range falls back to 5.
        if (int.TryParse(mqRpcLongTimeoutStr, out int value))
        {
            return value;
        }

        return DefaultRabbitMqRpcLongTimeout;
    }
    
    /// <summary>
    /// Retrieves the configured multi-tenant enabled flag from environment variables.
    /// </summary>
    /// <returns>The enabled flag, or the default if not configured or invalid.</returns>
    private static bool GetMultiTenantEnabled()
    {
        string? multiTenantStr = Environment.GetEnvironmentVariable(MultiTenantEnabledEnvName);

        if (string.IsNullOrWhiteSpace(multiTenantStr))
        {
            return DefaultMultiTenantEnabled;
        }

        // bool.TryParse accepts only "true" or "false", ignoring case and surrounding whitespace.
        // "1", "yes" or "on" give the default, false.
        if (bool.TryParse(multiTenantStr, out bool value))
        {
            return value;
        }

        return DefaultMultiTenantEnabled;
    }
}
