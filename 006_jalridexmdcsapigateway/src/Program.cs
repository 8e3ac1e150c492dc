using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.caching;
using jalridex.mdss.singlesignon;
using StackExchange.Redis;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Starts the Startup wiring, plus what the newer parts need: the newer policy names, the single sign-on handlers,
    /// schemes and options that SsoController and ConfigurationController use, and the newer bus the audit log services
    /// (016) publish on.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var startup = new Startup(builder.Configuration);
            startup.ConfigureServices(builder.Services);

            builder.Services.AddSingleton<jalridex.mdss.eventbus.common.IEventBusFactory>(_ =>
            {
                var factory = new jalridex.mdss.eventbus.common.EventBusFactory();
                factory.CreateEventBus(new jalridex.mdss.eventbus.common.EventBusConfig("RABBITMQ_GATEWAY_PREFETCH_COUNT")).GetAwaiter().GetResult();
                return factory;
            });
            builder.Services.AddSingleton<ITenantProvider, TenantProvider>();
            builder.Services.AddSingleton<jalridex.mdss.eventbus.common.IEventBusTenantProvider, jalridex.mdss.eventbus.common.EventBusTenantProvider>();

            // The webhook reads the licence validation the licence service caches in Redis; connected on first use.
            builder.Services.AddSingleton<IConnectionMultiplexer>(_ =>
            {
                var cacheOptions = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
                cacheOptions.SyncTimeout = 10000;
                return ConnectionMultiplexer.Connect(cacheOptions);
            });
            builder.Services.AddSingleton<ICacheWrapper, CacheWrapper>();
            builder.Services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
            builder.Services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();

            builder.Services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(GetSsoConfigQueryRequest).Assembly));
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddTransient<IOpenIdConnectEndpointRetriever, OpenIdConnectEndpointRetriever>();
            builder.Services.AddTransient<IOpenIdConnectRequestsFactory, OpenIdConnectRequestsFactory>();
            builder.Services.AddTransient<ISsoConfigValidator, SsoConfigValidator>();
            builder.Services.AddSingleton<OpenIdConnectPostConfigureOptions>();
            builder.Services.AddAuthentication().AddCookie().AddOpenIdConnect();
            // Every request initialises the OpenID Connect handler, so without an enabled stored configuration (a disabled one
            // is saved unvalidated) it gets a placeholder that passes validation; SsoController refuses to log in until one is saved.
            builder.Services.AddOptions<OpenIdConnectOptions>(OpenIdConnectDefaults.AuthenticationScheme)
                .Configure<ISsoConfigProvider, IManagedAesFactory>((options, ssoConfigProvider, managedAesFactory) =>
                    OpenIdAuthenticator.Configure(options, ssoConfigProvider.GetFirst().GetAwaiter().GetResult() is { IsEnabled: true } ssoConfig
                        ? ssoConfig : new SsoConfig { ClientId = "not-configured", Authority = "https://localhost/not-configured" }, managedAesFactory));

            builder.Services.AddSingleton<IAuthorizationHandler, LocalOrSsoAdministratorRoleAuthorizationHandler>();
            builder.Services.AddSingleton<IAuthorizationHandler, LocalOrSsoReadOnlyAdministratorRoleAuthorizationHandler>();
            builder.Services.AddSingleton<IAuthorizationHandler, SsoReadOnlyAdministratorRoleAuthorizationHandler>();
            builder.Services.AddAuthorization(options =>
            {
                options.AddPolicy("HasLocalAdministrativePrivileges", policy => policy.Requirements.Add(new AdministratorRoleRequirement()));
                options.AddPolicy("HasLocalOrSsoAdministrativePrivileges", policy => policy.Requirements.Add(new LocalOrSsoAdministratorRoleRequirement()));
                options.AddPolicy("HasLocalOrSsoReadOnlyPrivileges", policy => policy.Requirements.Add(new LocalOrSsoReadOnlyAdministratorRoleRequirement()));
                options.AddPolicy("HasSsoReadOnlyPrivileges", policy => policy.Requirements.Add(new SsoReadOnlyAdministratorRoleRequirement()));
            });

            var app = builder.Build();
            startup.Configure(app, app.Environment);
            await app.RunAsync();
        }
    }
}
