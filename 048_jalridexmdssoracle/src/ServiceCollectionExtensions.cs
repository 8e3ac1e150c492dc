/*
 * Registers the Oracle client factory as transient, so each resolution yields a new
 * OracleServiceClientFactory instance.
 */
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.oracle;

public static class ServiceCollectionExtensions
{
    public static void AddOracleSdkClientDependencies(this IServiceCollection services)
    {
        services.AddTransient<IOracleServiceClientFactory, OracleServiceClientFactory>();
    }
}
