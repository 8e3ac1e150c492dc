/*
 * Wires up the API gateway's dependency-injection container and host logging before the web
 * application is built. The public extension method is the single entry point: it configures
 * Serilog, then calls private Configure* helpers, each of which registers one related group of
 * services with a chosen lifetime (singleton, transient, a pre-built instance or a factory
 * lambda). Some helpers do work at registration time rather than at resolve time: the Redis
 * connection is opened, the database providers are constructed, and the AppSettings section is
 * read for authentication. Policy names and Swagger scheme ids are plain strings that other code
 * must match exactly.
 */
using System;
using System.Reflection;
using MediatR;
using FluentValidation;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.OpenApi.Models;
using StackExchange.Redis;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.import.data;
using jalridex.mdcs.license.client;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using jalridex.mdcs.scanning;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.singlesignon;
using Serilog;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Static holder for the registration extension and its helpers; it keeps no state of its own,
    /// and everything it builds goes into the IServiceCollection it is handed.
    /// </summary>
    internal static class RegisterServiceDependencies
    {
        /// <summary>
        /// Called once on the builder before Build(); it returns the same builder so the call can
        /// be chained. Registrations are added in call order, and for a service type registered
        /// more than once a single resolve gets the last registration, while enumerable resolution
        /// gets all of them.
        /// </summary>
        public static WebApplicationBuilder RegisterServices(this WebApplicationBuilder builder)
        {
            var services = builder.Services;

            // Logger settings come from the host configuration, by default from its "Serilog"
            // section, so sinks and levels change without code changes.
            builder.Host.UseSerilog((builderContext, loggerConfiguration) =>
                loggerConfiguration.ReadFrom.Configuration(builderContext.Configuration));

            // Providers are built eagerly here from one shared database object, so they exist
            // before any request arrives.
            ConfigureDatabaseProviders(services);
            // With NullValueHandling.Ignore, properties whose value is null are left out of
            // serialized responses entirely, so clients see an absent field instead of an explicit
            // null.
            services.AddControllers()
                .AddNewtonsoftJson(opt =>
                    opt.SerializerSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore);
            ConfigureUtils(services);
            ConfigureImportExport(services);
            ConfigureEventBus(services);
            ConfigureAudit(services);
            ConfigureLicense(services);
            ConfigureValidators(services);
            ConfigureCommandFactories(services);
            ConfigureQueryFactories(services);
            ConfigureStorageServices(services);
            ConfigureFileFactories(services);
            ConfigureMetaDefenderCoreServices(services);
            ConfigureAppSettings(services, builder.Configuration);
            // Registers IHttpClientFactory, letting services obtain pooled HttpClient instances
            // instead of creating their own.
            services.AddHttpClient();
            // Authentication reads the AppSettings section directly from configuration rather than
            // from the IOptions binding registered just above, so it does not depend on that
            // binding.
            ConfigureAuthentication(services, builder.Configuration);
            ConfigureAuthorization(services);
            ConfigureMediatR(services);
            ConfigureMediatRValidators(services);
            ConfigureHelpers(services);
            ConfigureManagers(services);
            ConfigureAzureBlobServices(services);
            // The hosted service is started and stopped with the host, and it is created as a
            // singleton for the application's lifetime.
            services.AddHostedService<ApiGatewayHostedService>();
            ConfigureSwagger(services);
            ConfigureSignalR(services);
            ConfigureCache(services);

            services.AddTransient<IOpenIdConnectEndpointRetriever, OpenIdConnectEndpointRetriever>();
            services.AddTransient<IOpenIdConnectRequestsFactory, OpenIdConnectRequestsFactory>();

            // Registers IHttpContextAccessor so that services outside controllers can reach the
            // current request.
            services.AddHttpContextAccessor();

            return builder;
        }

        /// <summary>
        /// Opens the Redis connection during registration, so the cache server is contacted at
        /// startup. The one multiplexer instance is then shared by every consumer that resolves
        /// IConnectionMultiplexer.
        /// </summary>
        private static void ConfigureCache(IServiceCollection services)
        {
            var configurationOptions = ConfigurationOptions.Parse(CacheServerSettings.GetCacheConnectionString());
            // SyncTimeout is in milliseconds, so synchronous Redis operations get 10 seconds
            // before timing out.
            configurationOptions.SyncTimeout = 10000;

            var connectionMultiplexer = ConnectionMultiplexer.Connect(configurationOptions);
            // Registering an existing instance means the container hands out this exact
            // multiplexer; it is never constructed again per request.
            services.AddSingleton<IConnectionMultiplexer>(connectionMultiplexer);

            services.AddTransient<ICacheServiceRetryPolicy, CacheServiceRetryPolicy>();
            services.AddTransient<ICacheServiceFactory, CacheServiceFactory>();
        }

        /// <summary>
        /// Storage and core-pool checks are transient, so each consumer gets a fresh checker.
        /// </summary>
        private static void ConfigureHelpers(IServiceCollection services)
        {
            services.AddTransient<IStorageChecker, StorageChecker>();
            services.AddTransient<ICorePoolNameChecker, CorePoolNameChecker>();
            services.AddTransient<IStorageTypeValidatorFactory, StorageTypeValidatorFactory>();
        }

        /// <summary>
        /// MediatR scans the executing assembly plus the assemblies that contain the three named
        /// handler types, and registers every request handler it finds there. A handler placed in
        /// another assembly is not found unless that assembly is added to this list.
        /// </summary>
        private static void ConfigureMediatR(IServiceCollection services)
        {
            services.AddMediatR(Assembly.GetExecutingAssembly(),
                typeof(UpdateSsoConfigCommandHandler).Assembly,
                typeof(AuthenticateCommandHandler).Assembly,
                typeof(GetSsoConfigQueryHandler).Assembly);

            // Pipelines are transient: each resolve yields a new instance, so no state is carried
            // from one request to the next.
            services.AddTransient<IAddStoragePipeline, AddStoragePipeline>();
            services.AddTransient<IDeleteStoragePipeline, DeleteStoragePipeline>();
            services.AddTransient<IImportSettingsPipeline, ImportSettingsPipeline>();
            services.AddTransient<IUpdateSmtpConfigPipeline, UpdateSmtpConfigPipeline>();
            services.AddTransient<IUpdateUserPipeline, UpdateUserPipeline>();
            services.AddTransient<IAddMetaDefenderCorePipeline, AddMetaDefenderCorePipeline>();
            services.AddTransient<IUpdateMetaDefenderCorePipeline, UpdateMetaDefenderCorePipeline>();
            services.AddTransient<IDeleteMetaDefenderCorePipeline, DeleteMetaDefenderCorePipeline>();
            services.AddTransient<IUpdateStoragePipeline, UpdateStoragePipeline>();
            services.AddTransient<IUserCleanupPipeline, UserCleanupPipeline>();
        }

        /// <summary>
        /// Every FluentValidation validator in this assembly is registered by scanning. The
        /// explicit entries map a response type to the service that turns validation failures into
        /// that response type, one per listed response.
        /// </summary>
        private static void ConfigureMediatRValidators(IServiceCollection services)
        {
            services.AddValidatorsFromAssembly(Assembly.GetExecutingAssembly());
            services.AddTransient<IValidationResultService<RequestResetPasswordCommandResponse>, ResetPasswordCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<ResetPasswordCommandResponse>, UpdateResetPasswordCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<ValidateResetPasswordCommandResponse>, ValidateResetPasswordCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<DeleteScansCommandResponse>, DeleteScansCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<DeleteScanSchedulesCommandResponse>, DeleteScanSchedulesCommandValidatorResultService>();
        }

        private static void ConfigureUtils(IServiceCollection services)
        {
            services.AddSingleton<IFileApi, FileApi>();
            services.AddTransient<IChartDataHelper, ChartDataHelper>();

            ConfigureRetryPolicyFactories(services);
            ConfigureFactories(services);
        }

        /// <summary>
        /// The Graph retry policy factory is built by a lambda, so its constructor receives the
        /// literal false instead of arguments resolved from the container. It is a singleton, so
        /// that lambda runs at most once.
        /// </summary>
        private static void ConfigureRetryPolicyFactories(IServiceCollection services)
        {
            services.AddSingleton<IGraphApiRetryPolicyFactory, GraphApiRetryPolicyFactory>(
                _ => new GraphApiRetryPolicyFactory(false));
            // The Box retry policy factory is transient, unlike the Graph one, so each consumer
            // gets its own instance.
            services.AddTransient<IBoxRetryPolicyFactory, BoxRetryPolicyFactory>();
        }

        /// <summary>
        /// Most of these are singletons and live for the application's lifetime; any transient they
        /// depend on is captured once and reused for as long as the singleton lives.
        /// </summary>
        private static void ConfigureFactories(IServiceCollection services)
        {
            services.AddSingleton<ILoginDelayHandler, LoginDelayHandler>();
            services.AddSingleton<IAuthTokenHelper, AuthTokenHelper>();
            services.AddSingleton<IManagedAesFactory, ManagedAesFactory>();
            services.AddSingleton<IHttpRequestReader, HttpRequestReader>();
            services.AddSingleton<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
            services.AddSingleton<IRestClientFactory, RestClientFactory>();
            services.AddSingleton<IScanFactory, ScanFactory>();
            // This one retriever is transient, even though everything else in this group is a
            // singleton.
            services.AddTransient<ICorePoolStorageUsageRetriever, CorePoolStorageUsageRetriever>();
            services.AddSingleton<IStorageLocationsRetrieverFactory, StorageLocationsRetrieverFactory>();
        }

        private static void ConfigureImportExport(IServiceCollection services)
        {
            services.AddSingleton<IImportConfigVersionUpgradeFactory, ImportConfigVersionUpgradeFactory>();
            services.AddSingleton<IImportConfigUpgrader, ImportConfigUpgrader>();
        }

        /// <summary>
        /// The event bus factory and service are singletons, so one bus service is shared; the
        /// gateway service that uses it is transient.
        /// </summary>
        private static void ConfigureEventBus(IServiceCollection services)
        {
            services.AddSingleton<IEventBusFactory, EventBusFactory>();
            services.AddSingleton<IEventBusService, EventBusService>();
            services.AddTransient<IApiGatewayService, ApiGatewayService>();
        }

        /// <summary>
        /// Each audit area has its own log service, all singletons. The auditor factories and the
        /// helper are registered alongside them, so they can take these log services as
        /// dependencies.
        /// </summary>
        private static void ConfigureAudit(IServiceCollection services)
        {
            services.AddSingleton<ISmtpLogService, SmtpLogService>();
            services.AddSingleton<INotificationLogService, NotificationLogService>();
            services.AddSingleton<IStorageLogService, StorageLogService>();
            services.AddSingleton<IUserLogService, UserLogService>();
            services.AddSingleton<IDeepCdrLogService, DeepCdrLogService>();
            services.AddSingleton<IAuthenticationLogService, AuthenticationLogService>();
            services.AddSingleton<IReportLogService, ReportLogService>();
            services.AddSingleton<IMetaDefenderLogService, MetaDefenderCoreLogService>();
            services.AddSingleton<ICorePoolLogService, CorePoolLogService>();
            services.AddSingleton<ILicenseLogService, LicenseLogService>();
            services.AddSingleton<IImportExportLogService, ImportExportLogService>();
            services.AddSingleton<IAuditorFactory, AuditorFactory>();
            services.AddSingleton<ISecurityChecklistLogService, SecurityChecklistLogService>();
            services.AddSingleton<IPostActionsAuditorFactory, PostActionsAuditorFactory>();
            services.AddSingleton<IFileTaggingLogService, FileTaggingLogService>();
            services.AddSingleton<IExternalLoggersLogService, ExternalLoggersLogService>();
            services.AddSingleton<IAuditorHelper, AuditorHelper>();
            services.AddSingleton<IDataRetentionLogService, DataRetentionLogService>();
            services.AddSingleton<IApiKeyLogService, ApiKeyLogService>();
            services.AddSingleton<ISsoConfigurationLogService, SsoConfigurationLogService>();
        }

        /// <summary>
        /// The license client and its factory are singletons, so every consumer shares one client
        /// instance.
        /// </summary>
        private static void ConfigureLicense(IServiceCollection services)
        {
            services.AddSingleton<ILicenseClientFactory, LicenseClientFactory>();
            services.AddSingleton<ILicenseClient, LicenseClient>();
            services.AddSingleton<IStorageLicenseClient, StorageLicenseClient>();
            services.AddSingleton<IStorageToCountUsersForNewStorageRequestFactory, StorageToCountUsersForNewStorageRequestFactory>();
            services.AddSingleton<IGetLicenseValidationQuery, GetLicenseValidationQuery>();
        }

        private static void ConfigureValidators(IServiceCollection services)
        {
            services.AddSingleton<IStorageValidatorFactory, StorageValidatorFactory>();
            services.AddSingleton<IValidateUserHelper, ValidateUserHelper>();
            services.AddSingleton<ICoreTestFactory, CoreTestFactory>();
            services.AddSingleton<ILicenseStorageTypeValidationFactory, LicenseStorageTypeValidationFactory>();
        }

        private static void ConfigureCommandFactories(IServiceCollection services)
        {
            services.AddSingleton<ICommandFactory, CommandFactory>();
            services.AddSingleton<IUserCommandFactory, UserCommandFactory>();
            services.AddSingleton<IScanScheduleCommandFactory, ScanScheduleCommandFactory>();
            services.AddSingleton<IScanCommandFactory, ScanCommandFactory>();
            services.AddSingleton<ILicensingCommandFactory, LicensingCommandFactory>();
            services.AddSingleton<IStorageCommandFactory, StorageCommandFactory>();
            services.AddSingleton<IUpdateOtherStoragesCommandFactory, UpdateOtherStoragesCommandFactory>();
        }

        private static void ConfigureQueryFactories(IServiceCollection services)
        {
            services.AddSingleton<IQueryFactory, QueryFactory>();
            services.AddSingleton<IScanScheduleQueryFactory, ScanScheduleQueryFactory>();
            services.AddSingleton<IUserQueryFactory, UserQueryFactory>();
            services.AddSingleton<IStorageIdentityQueryFactory, StorageIdentityQueryFactory>();
            services.AddSingleton<IVersionQueryFactory, VersionQueryFactory>();
        }

        /// <summary>
        /// Shared storage services come first; the AWS, OneDrive and Box helpers add the
        /// provider-specific ones.
        /// </summary>
        private static void ConfigureStorageServices(IServiceCollection services)
        {
            services.AddSingleton<IStorageFactory, StorageFactory>();
            services.AddSingleton<IStorageUsersRetrieverFactory, StorageUsersRetrieverFactory>();
            services.AddSingleton<INewUserRequestHelper, NewUserRequestHelper>();
            services.AddSingleton<IStorageEventPublisher, StorageEventPublisher>();
            services.AddSingleton<ISecurityChecklistEventPublisher, SecurityChecklistEventPublisher>();

            // Nested calls keep each provider's registrations together; their order relative to
            // each other does not matter because they register distinct service types.
            ConfigureAwsServices(services);
            ConfigureOneDriveServices(services);
            ConfigureBoxServices(services);
        }

        /// <summary>
        /// Event publishing for core pools is a singleton, while the response-helper factory is
        /// transient.
        /// </summary>
        private static void ConfigureMetaDefenderCoreServices(IServiceCollection services)
        {
            services.AddSingleton<ICorePoolEventPublisher, CorePoolEventPublisher>();
            services.AddTransient<IMetaDefenderCoreCommandResponseHelpersFactory,
                MetaDefenderCoreCommandResponseHelpersFactory>();
        }

        private static void ConfigureAwsServices(IServiceCollection services)
        {
            services.AddTransient<IAmazonS3CredentialsValidator, AmazonS3CredentialsValidator>();
        }

        private static void ConfigureFileFactories(IServiceCollection services)
        {
            services.AddSingleton<IOneDriveFileOperationsRequestsFactory, OneDriveFileOperationsRequestsFactory>();
            services.AddSingleton<IBoxObjectOperationsRequestsFactory, BoxObjectOperationsRequestsFactory>();
        }

        private static void ConfigureOneDriveServices(IServiceCollection services)
        {
            services.AddSingleton<IUsersRequestsFactory, UsersRequestsFactory>();
            services.AddSingleton<IGroupsRequestsFactory, GroupsRequestsFactory>();
            services.AddSingleton<IDriveItemsRequestsFactory, DriveItemsRequestsFactory>();
            services.AddSingleton<IDriveRequestsFactory, DriveRequestsFactory>();
            services.AddSingleton<IGraphServiceClientFactory, GraphServiceClientFactory>();
        }

        private static void ConfigureAzureBlobServices(IServiceCollection services)
        {
            services.AddSingleton<IAzureBlobRequestsFactory, AzureBlobRequestsFactory>();
            services.AddSingleton<IAzureBlobClientFactory, AzureBlobClientFactory>();
            services.AddTransient<IBlobUploadRequestsFactory, BlobUploadRequestsFactory>();
        }

        private static void ConfigureBoxServices(IServiceCollection services)
        {
            services.AddTransient<IBoxClientFactory, BoxClientFactory>();
            services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
            services.AddTransient<ICredentialsFileInputHelper, CredentialsFileInputHelper>();
            services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
            services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
            services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
            services.AddTransient<IBoxValidator, BoxValidator>();
        }

        /// <summary>
        /// A single database object and a single retry policy are created here and shared by every
        /// provider that the factory exposes.
        /// </summary>
        private static void ConfigureDatabaseProviders(IServiceCollection services)
        {
            // The constructor argument is null; what the database does with that is decided inside
            // MongoDatabase.
            var database = new MongoDatabase(null);
            IGenericProviderRetryPolicy retryPolicy = new GenericProviderRetryPolicy();
            IProviderFactory providerFactory = new ProviderFactory(database, retryPolicy);

            // AddSingleton with an instance infers the service type from the property's declared
            // type, so each provider is resolvable by that type and is never re-created. The
            // properties are read once, here, and the returned objects become the singletons.
            services.AddSingleton(providerFactory.StorageProvider);
            services.AddSingleton(providerFactory.ScanProvider);
            services.AddSingleton(providerFactory.MetaDefenderCoreProvider);
            services.AddSingleton(providerFactory.FileProvider);
            services.AddSingleton(providerFactory.SmtpProvider);
            services.AddSingleton(providerFactory.EmailNotificationsProvider);
            services.AddSingleton(providerFactory.UserProvider);
            services.AddSingleton(providerFactory.RefreshTokenProvider);
            services.AddSingleton(providerFactory.OnboardingProvider);
            services.AddSingleton(providerFactory.RetentionProvider);
            services.AddSingleton(providerFactory.SecurityChecklistProvider);
            services.AddSingleton(providerFactory.CorePoolProvider);
            services.AddSingleton(providerFactory.ResetTokenProvider);
            services.AddSingleton(providerFactory.ApiKeyProvider);
            services.AddSingleton(providerFactory.ObjectIdentityProvider);
            services.AddSingleton(providerFactory.ScanCacheProvider);
            services.AddSingleton(providerFactory.SsoConfigProvider);
        }

        private static void ConfigureSignalR(IServiceCollection services)
        {
            services.AddSingleton<IHubEventHandlerFactory, HubEventHandlerFactory>();
            // AddSignalR registers the hub infrastructure; the broadcaster below is a singleton
            // that is shared across all connections.
            services.AddSignalR();
            services.AddSingleton<ISignalRBroadcaster, SignalRBroadcaster>();
        }

        private static void ConfigureManagers(IServiceCollection services)
        {
            services.AddSingleton<IReportManager, ReportManager>();
            services.AddSingleton<IScanCacheManager, ScanCacheManager>();
        }

        /// <summary>
        /// Binds the "AppSettings" section to IOptions&lt;AppSettings&gt;; values are read when the
        /// options are first requested, not at this point.
        /// </summary>
        private static void ConfigureAppSettings(IServiceCollection services, IConfiguration configuration)
        {
            var appSettingsSection = configuration.GetSection("AppSettings");
            services.Configure<AppSettings>(appSettingsSection);
        }

        private static void ConfigureAuthentication(IServiceCollection services, IConfiguration configuration)
        {
            // Get<AppSettings>() reads the section immediately and returns null when the section
            // is absent; that value is passed as-is to the Authenticator.
            var appSettings = configuration.GetSection("AppSettings").Get<AppSettings>();

            services.AddTransient<CookieAuthValidator>();
            services.AddTransient<ISsoConfigValidator, SsoConfigValidator>();
            // Registers the OpenID Connect post-configure options as a concrete singleton, so it
            // can be resolved directly by type.
            services.AddSingleton<Microsoft.AspNetCore.Authentication.OpenIdConnect.OpenIdConnectPostConfigureOptions>();
            // The Authenticator is used only to add authentication services to the collection; the
            // object itself is not kept after this call.
            new Authenticator(appSettings, services).AddAuthentication();
        }

        /// <summary>
        /// Every handler is registered under the same IAuthorizationHandler type. The authorization
        /// system resolves all of them and offers each requirement to each handler, so adding a
        /// role check means adding a handler here.
        /// </summary>
        private static void ConfigureAuthorizationHandlers(IServiceCollection services)
        {
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, LocalOrSsoAdministratorRoleAuthorizationHandler>();
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, LocalAdministratorRoleAuthorizationHandler>();
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, SsoAdministratorRoleAuthorizationHandler>();
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, LocalOrSsoReadOnlyAdministratorRoleAuthorizationHandler>();
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, LocalReadOnlyAdministratorRoleAuthorizationHandler>();
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, SsoReadOnlyAdministratorRoleAuthorizationHandler>();
            services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, EventBasedServiceRoleAuthorizationHandler>();
        }

        private static void ConfigureAuthorization(IServiceCollection services)
        {
            ConfigureAuthorizationHandlers(services);

            // Each policy holds exactly one requirement and passes only when some handler marks
            // that requirement as succeeded. The policy names are matched as exact strings
            // wherever a policy is requested, so renaming one here breaks every place that refers
            // to the old name.
            services.AddAuthorization(options =>
            {
                options.AddPolicy("HasLocalOrSsoAdministrativePrivileges",
                    policy => policy.Requirements.Add(new LocalOrSsoAdministratorRoleRequirement()));
                options.AddPolicy("HasSsoAdministrativePrivileges",
                    policy => policy.Requirements.Add(new SsoAdministratorRoleRequirement()));
                options.AddPolicy("HasLocalAdministrativePrivileges",
                    policy => policy.Requirements.Add(new LocalAdministratorRoleRequirement()));

                options.AddPolicy("HasLocalOrSsoReadOnlyPrivileges",
                    policy => policy.Requirements.Add(new LocalOrSsoReadOnlyAdministratorRoleRequirement()));
                options.AddPolicy("HasSsoReadOnlyPrivileges",
                    policy => policy.Requirements.Add(new SsoReadOnlyAdministratorRoleRequirement()));
                options.AddPolicy("HasLocalReadOnlyPrivileges",
                    policy => policy.Requirements.Add(new LocalReadOnlyAdministratorRoleRequirement()));
                options.AddPolicy("HasServicePrivileges",
                    policy => policy.Requirements.Add(new EventBasedServiceRoleRequirement()));
            });
        }

        private static void ConfigureSwagger(IServiceCollection services)
        {
            // Builds one OpenAPI document named "v1"; that name becomes part of the route the
            // generated JSON is served from.
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo
                {
                    Title = "MetaDefender for Secure Storage API",
                    Version = "v1",
                    Description = DocumentationHelper.GetApiDescription()
                });

                // Declares an HTTP bearer scheme under the id "Bearer", so Swagger UI shows a
                // token input box and sends the token in the Authorization header.
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    Description = DocumentationHelper.GetAuthenticationDescription(),
                    Type = SecuritySchemeType.Http,
                    Scheme = "bearer"
                });

                // The requirement applies the scheme globally by referring to the same "Bearer"
                // id, so the two strings must stay equal. The scope list is empty because bearer
                // schemes carry no scopes.
                c.AddSecurityRequirement(new OpenApiSecurityRequirement
                {
                    {
                        new OpenApiSecurityScheme
                        {
                            Reference = new OpenApiReference
                            {
                                Type = ReferenceType.SecurityScheme,
                                Id = "Bearer"
                            }
                        },
                        Array.Empty<string>()
                    }
                });

                // An empty server URL is a relative reference, so tools resolve API calls against
                // the location the document was served from.
                c.AddServer(new OpenApiServer { Url = string.Empty });
                // Enables the Swashbuckle annotation attributes on controllers and models, so they
                // can add summaries and metadata to the document.
                c.EnableAnnotations();

                // This document filter runs after the whole document has been generated and can
                // rewrite enum schemas across every operation.
                c.DocumentFilter<EnumDescriptionGenerator>();
            });
        }
    }
}
