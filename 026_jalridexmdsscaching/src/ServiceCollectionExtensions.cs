/*
 * Registers the caching services. The retry policy, factory and distributed lock are transient,
 * while one Redis connection and one wrapper built on it are shared as singletons.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using StackExchange.Redis;

namespace jalridex.mdss.caching;

public static class ServiceCollectionExtensions
{
   public static IServiceCollection ConfigureCache(this IServiceCollection services, IHostEnvironment environment)
   {
      services.AddMemoryCache();
      services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
      services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
      services.AddTransient<RedisDistributedLock>();

      return services.UseRedis();
   }
   private static IServiceCollection UseRedis(this IServiceCollection services)
   {
      var cacheConnectionString = CacheServerSettings.GetCacheConnectionString();

      // The Redis connection is opened here, during registration, not lazily when the service is
      // first resolved.
      var connectionMultiplexer = ConnectionMultiplexer.Connect(ConfigurationOptions.Parse(cacheConnectionString));
      services.AddSingleton<IConnectionMultiplexer>(connectionMultiplexer);
      // The wrapper is resolved from the registered multiplexer, so every service shares that one
      // connection.
      services.AddSingleton<ICacheWrapper, CacheWrapper>(provider => new CacheWrapper(provider.GetRequiredService<IConnectionMultiplexer>()));
      return services;
   }
}
