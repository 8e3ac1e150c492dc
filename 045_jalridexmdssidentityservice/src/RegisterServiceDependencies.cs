/*
 * Builds the identity service's web host by running one extension method, RegisterServices, that
 * fills the builder's IServiceCollection through a chain of private helpers. It sets the listening
 * endpoint and loads configuration and logging first, then adds caching, repositories, PostgreSQL
 * contexts, controllers, audit, settings, authentication, MediatR, user pipelines, helpers, a
 * hosted service and session support, and registers the event bus last. All helpers write to the
 * same collection, so when one interface is registered more than once, the last registration is
 * the one a single resolution returns. Nothing is resolved here; the registrations only take
 * effect when the host is built.
 */
using ITfoxtec.Identity.Saml2;
using MediatR;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdss.singlesignon;
using jalridex.mdcs.logging.client;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Reflection;
using System.Text.Json.Serialization;

namespace jalridex.mdss.identity.service
{
    /// <summary>
    /// The class is static and non-generic so that RegisterServices can be an extension method on
    /// WebApplicationBuilder.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "DI registration glue — no testable business logic.")]
    static class RegisterServiceDependencies
    {
        /// <summary>
        /// Used by all three DbContexts: a transient Npgsql failure is retried up to 5 times before
        /// the exception reaches the caller.
        /// </summary>
        private const int PostgreSqlMaxRetryCount = 5;

        /// <summary>
        /// Returns the same builder so the caller can keep chaining; the supplied factory instance
        /// is registered as a singleton at the end.
        /// </summary>
        public static WebApplicationBuilder RegisterServices(this WebApplicationBuilder builder,
            EventBusFactory eventBusFactory)
        {
            // When ASPNETCORE_URLS is not set, listen on the service port with HTTP/1.1
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ASPNETCORE_URLS")))
            {
                // Only applies when ASPNETCORE_URLS is absent or empty; a set value leaves
                // endpoint binding to the standard URL configuration.
                builder.WebHost.ConfigureKestrel(options =>
                {
                    // Binds on every IPv4 interface, and with Protocols fixed to Http1 clients
                    // cannot negotiate HTTP/2 on this port.
                    options.Listen(IPAddress.Any, EnvironmentVariable.IdentityServicePort, o =>
                    {
                        o.Protocols = HttpProtocols.Http1;
                    });
                });
            }

            var services = builder.Services;

            // Missing settings.json throws at startup, and edits need a restart; being added after
            // the default sources, its keys override theirs.
            builder.Configuration.AddJsonFile("settings.json", optional: false, reloadOnChange: false);
            // The logger's service name comes from the executing assembly, so it follows the
            // assembly name.
            builder.Host.ConfigureSerilog(Extensions.GetServiceName(Assembly.GetExecutingAssembly()));

            services.ConfigureCache(builder.Environment);
            ConfigureDatabaseProviders(services);
            ConfigureSqlDatabase(services);

            services.AddMdssTelemetry();
            // The returned IMvcBuilder is discarded on purpose; only the JSON options are set on
            // it.
            _ = services.AddControllers()
                .AddJsonOptions(opt =>
                {
                    //Only json properties which are not null should be included in the internal event
                    opt.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
                    // Request bodies bind properties regardless of casing, so "userName" and
                    // "UserName" map to the same member.
                    opt.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
                });

            ConfigureAudit(services);
            ConfigureAppSettings(services, builder.Configuration);
            services.AddHttpClient();
            ConfigureAuthentication(services);
            ConfigureMediatR(services);
            ConfigurePipelines(services);
            ConfigureHelpers(services);
            services.AddHostedService<IdentityHostedService>();
            services.AddHttpContextAccessor();

            // AddDistributedMemoryCache registers with TryAdd, so an IDistributedCache registered
            // earlier in this method is kept; otherwise session data lives in process memory, per
            // instance, and is lost on restart.
            services.AddDistributedMemoryCache();

            services.AddSession(options =>
            {
                // A session expires after 30 minutes without a request; each request restarts the
                // timer.
                options.IdleTimeout = TimeSpan.FromMinutes(30);
                // HttpOnly keeps the session cookie out of reach of page scripts, and IsEssential
                // lets it be written even when a cookie consent policy blocks non-essential
                // cookies.
                options.Cookie.HttpOnly = true;
                options.Cookie.IsEssential = true;
            });

            ConfigureEventBus(builder.Services, eventBusFactory);

            return builder;
        }

        /// <summary>
        /// Scoped, so one instance of each pipeline is shared by everything resolved within the
        /// same request scope.
        /// </summary>
        private static void ConfigurePipelines(IServiceCollection services)
        {
            services.AddScoped<IGetUsersPipeline, GetUsersPipeline>();
            services.AddScoped<IAddUserPipeline, AddUserPipeline>();
            services.AddScoped<IRegisterUserPipeline, RegisterUserPipeline>();
            services.AddScoped<ICreateUserPipeline, CreateUserPipeline>();
            services.AddScoped<IDeleteUserPipeline, DeleteUserPipeline>();
            services.AddScoped<IUpdateUserPipeline, UpdateUserPipeline>();
            services.AddScoped<IUpdatePasswordPipeline, UpdatePasswordPipeline>();
            services.AddScoped<IAuthenticateUserPipeline, AuthenticateUserPipeline>();
            services.AddScoped<IImportUsersPipeline, ImportUsersPipeline>();
        }

        private static void ConfigureMediatR(IServiceCollection services)
        {
            var mediatRAssemblies = new List<Assembly>
            {
                Assembly.GetExecutingAssembly()
            };

            services.AddMediatR(cfg =>
            {
                // Handlers are discovered only in this assembly; handlers in referenced assemblies
                // are not picked up.
                cfg.RegisterServicesFromAssemblies([.. mediatRAssemblies]);
                // The open generic behavior wraps every request/response pair, and a new instance
                // is created for each handled request.
                cfg.AddOpenBehavior(typeof(RequestLoggingPipelineBehavior<,>), ServiceLifetime.Transient);
            });
        }

        private static void ConfigureEventBus(IServiceCollection services, IEventBusFactory eventBusFactory)
        {
            // The generic argument is inferred from the parameter type, so the factory is
            // resolvable as IEventBusFactory, not as EventBusFactory.
            services.AddSingleton(eventBusFactory);
            services.AddSingleton<IEventBusService, EventBusService>();
            // Besides the bus, this method registers the core identity, token, encryption and OIDC
            // pre-warm services.
            services.AddScoped<IEventBusTenantProvider, EventBusTenantProvider>();

            services.AddScoped<IIdentityService, IdentityService>();
            services.AddScoped<IAbacService, AbacService>();
            services.AddTransient<IIdentityTelemetryService, IdentityTelemetryService>();
            services.AddScoped<IRefreshTokenService, RefreshTokensService>();
            services.AddScoped<IResetTokenService, ResetTokensService>();

            services.AddScoped<IEncryptionService, EncryptionService>();
            services.AddScoped<IRequestAuthenticationService, RequestAuthenticationService>();
            services.AddScoped<IDynamicOidcPreWarmService, DynamicOidcPreWarmService>();
        }

        /// <summary>
        /// Audit and log services are scoped, so each request scope gets its own instances.
        /// </summary>
        private static void ConfigureAudit(IServiceCollection services)
        {
            services.AddScoped<IAuditorFactory, AuditorFactory>();
            services.AddScoped<IUserLogService, UserLogService>();

            services.AddScoped<IAuthenticationLogService, AuthenticationLogService>();
            services.AddScoped<IImportExportLogService, ImportExportLogService>();
            services.AddScoped<IApiKeyLogService, ApiKeyLogService>();
            services.AddScoped<IAuthenticationLogService, AuthenticationLogService>();
            services.AddScoped<IUserLogService, UserLogService>();
            services.AddScoped<IUserTourLogService, UserTourLogService>();
        }

        private static void ConfigureDatabaseProviders(IServiceCollection services)
        {
            services.AddScoped<ISettingsRepository, SettingsRepository>();
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<IUserToursRepository, UserToursRepository>();
            services.AddScoped<IApiKeyRepository, ApiKeyRepository>();
            services.AddScoped<IResetTokenRepository, ResetTokenRepository>();
            services.AddScoped<IRefreshTokenRepository, RefreshTokenRepository>();
            services.AddScoped<IEventsRepository, EventsRepository>();
            services.AddScoped<ITenantRepository, TenantRepository>();
            services.AddScoped<ISsoConfigRepository, SsoConfigRepository>();
            services.AddScoped<IAbacRepository, AbacRepository>();
        }

        private static void ConfigureSqlDatabase(IServiceCollection services)
        {
            services.AddScoped<ITenantProvider, TenantProvider>();

            // Pool sizes come from environment variables; a missing or non-numeric value falls
            // back to 1 and 5 for the common data source.
            var minPoolSizeCommon = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MIN_POOL_SIZE"), out int commonMinPool) ? commonMinPool : 1;
            var maxPoolSizeCommon = int.TryParse(Environment.GetEnvironmentVariable("COMMONDBCONTEXT_MAX_POOL_SIZE"), out int commonMaxPool) ? commonMaxPool : 5;
            var dataSourceCommon = DataSourceBuilder.BuildContextDataSource(minPoolSizeCommon, maxPoolSizeCommon);

            var minPoolSizeUsers = int.TryParse(Environment.GetEnvironmentVariable("USERSDBCONTEXT_MIN_POOL_SIZE"), out int usersMinPool) ? usersMinPool : 1;
            // The second name is read only when the first variable is unset; e.g. first unset and
            // second "4" gives 4, but first "abc" gives the default 2 without checking the second.
            var maxPoolSizeUsers = int.TryParse(Environment.GetEnvironmentVariable("USERSDBCONTEXT_MAX_POOL_SIZE") ?? Environment.GetEnvironmentVariable("USERSBCONTEXT_MAX_POOL_SIZE"), out int usersMaxPool) ? usersMaxPool : 2;
            var dataSourceUsers = DataSourceBuilder.BuildContextDataSource(minPoolSizeUsers, maxPoolSizeUsers);

            // CommonDbContext and CrossTenantCommonDbContext receive the same dataSourceCommon
            // object, so they share its connection settings and pool limits.
            services.AddDbContext<CommonDbContext>(options =>
            {
                // NoTracking means loaded entities are not change-tracked; saving edits needs an
                // explicit Attach or Update.
                options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, b =>
                   b.EnableRetryOnFailure(PostgreSqlMaxRetryCount))
                    .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
            }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            // The identity context uses its own data source, sized by the USERS variables,
            // separate from the common one.
            services.AddDbContext<IdentityDbContext>(options =>
            {
                options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceUsers, b =>
                    b.EnableRetryOnFailure(PostgreSqlMaxRetryCount))
                    .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
            }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

            services.AddDbContext<CrossTenantCommonDbContext>(options =>
            {
                options.LogExecutionStrategyRetryException().UseNpgsql(dataSourceCommon, b =>
                   b.EnableRetryOnFailure(PostgreSqlMaxRetryCount))
                    .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
            }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        }

        /// <summary>
        /// Binds the AppSettings section to IOptions&lt;AppSettings&gt;; a missing section yields
        /// an AppSettings with default values rather than an error.
        /// </summary>
        private static void ConfigureAppSettings(IServiceCollection services, ConfigurationManager configuration)
        {
            var section = configuration.GetSection("AppSettings");
            services.Configure<AppSettings>(section);
        }

        private static void ConfigureAuthentication(IServiceCollection services)
        {
            services.AddTransient<ISsoConfigValidator, SsoConfigValidator>();
            services.AddTransient<IDefaultRoleClaimMapper, DefaultRoleClaimMapper>();
            services.AddTransient<IJalridexRoleClaimMapper, JalridexRoleClaimMapper>();
            services.AddTransient<IRoleClaimMapper, RoleClaimMapper>();
            services.AddTransient<IClaimProviderFactory, ClaimProviderFactory>();
            services.AddSingleton<ISaml2SettingsFactory, Saml2SettingsFactory>();
            // Registered ahead of authenticator.AddAuthentication, so the framework's TryAdd
            // default does not take its place and schemes can be resolved per tenant at run time.
            services.AddSingleton<IAuthenticationSchemeProvider, DynamicTenantAuthenticationSchemeProvider>();
            // Runs whenever an OpenIdConnectOptions instance is built, which is how tenant values
            // reach the OIDC handler options.
            services.AddSingleton<IConfigureOptions<OpenIdConnectOptions>, TenantOpenIdConnectOptionsConfigurator>();

            services.AddSingleton<ISidTicketKeyMapper, SidTicketKeyMapper>();
            // Both singletons live for the whole process, so whatever state they hold is shared
            // across all requests.
            services.AddSingleton<ISidAwareCacheTicketStore, SidAwareCacheTicketStore>();

            services.AddTransient<IOpenIdConnectEndpointRetriever, OpenIdConnectEndpointRetriever>();
            services.AddTransient<IOpenIdConnectRequestsFactory, OpenIdConnectRequestsFactory>();
            services.AddTransient<SsoCookieAuthenticator.CookieAuthValidator>();

            services.AddScoped<ITenantSsoConfigStore, TenantSsoConfigStore>();

            // Runs after the registrations above so the authentication setup sees the custom
            // scheme provider and options configurator already in the collection.
            var authenticator = new Authenticator(services);
            authenticator.AddAuthentication();
        }

        /// <summary>
        /// Public, unlike the other helpers, so it can also be called outside RegisterServices.
        /// </summary>
        public static void ConfigureHelpers(IServiceCollection services)
        {
            services.AddScoped<IValidateUserHelper, ValidateUserHelper>();
            services.AddScoped<ILoginDelayHandler, LoginDelayHandler>();
            services.AddScoped<INewUserRequestHelper, NewUserRequestHelper>();
            services.AddScoped<IUpdateUserHelper, UpdateUserHelper>();
            services.AddScoped<IAuthTokenHelper, AuthTokenHelper>();
            services.AddScoped<ISsoIdpTokenHelper, SsoIdpTokenHelper>();
            services.AddScoped<IUpdateUserDataParametersValidator, UpdateUserDataParametersValidator>();
            services.AddScoped<IUpdateUserRoleParametersValidator, UpdateUserRoleParametersValidator>();
            services.AddScoped<IRegisterUserParametersValidator, RegisterUserParametersValidator>();
            // Adds the AES factory through its own extension method; how its key is stored is
            // decided there.
            services.AddManagedAesFactoryWithStoredKey();
        }
    }
}
