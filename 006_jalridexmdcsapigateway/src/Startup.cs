/*
 * Sets up the API gateway's ASP.NET Core host in two phases that the runtime calls in turn:
 * ConfigureServices fills the dependency-injection container, and Configure builds the HTTP
 * request pipeline that later resolves services from it. ConfigureServices hands each area to a
 * small private helper: database providers, audit log services, licensing, storage backends,
 * MediatR pipelines, authorization, Swagger and SignalR. Most helpers only register types, so
 * nothing is built until something resolves it. The exceptions are the database providers and the
 * authenticator, which are constructed during registration. The configuration passed to the
 * constructor is read twice, once bound as options and once read directly for authentication.
 */
using FluentValidation;
using FluentValidation.AspNetCore;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using MongoDB.Bson.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.license.client;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.smb.client;
using jalridex.mdcs.microsoft;
using Microsoft.OpenApi.Models;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.models;
using Swashbuckle.AspNetCore.Filters;
using System.Net.Http.Headers;
using System.Reflection;
using Microsoft.AspNetCore.Http.Features;
using System;
using Constants = jalridex.mdcs.api.gateway.Constants;
using Microsoft.Kiota.Authentication.Azure;
using jalridex.mdcs.amazon;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.scanning;
using jalridex.mdcs.storages;
using jalridex.mdcs.import.data;
using Microsoft.AspNetCore.Mvc;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Created by the host with the application configuration, which the two runtime-called methods
    /// and their instance helpers then read.
    /// </summary>
    public sealed class Startup
    {
        public Startup(IConfiguration configuration)
        {
            // Kept for the two non-static helpers, ConfigureAppSettings and
            // ConfigureAuthentication, which read the "AppSettings" section; every other helper is
            // static and needs no configuration.
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        ///     This method gets called by the runtime. Use this method to add services to the container.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            // Providers are built here, at startup, as ready-made instances over one shared
            // database object, rather than being left for the container to construct on demand.
            ConfigureDatabaseProviders(services);

            // With implicit Required suppressed, a non-nullable reference property on a request
            // model is not treated as required by model validation, so a missing property alone
            // does not fail the request. Required-ness is left to explicit validators.
            // Newtonsoft.Json replaces the default serializer for controller input and output.
            services.AddControllers(o => o.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true).AddNewtonsoftJson(opt =>
            {
                // Null-valued properties are left out of serialized responses, so a client sees
                // the field missing rather than set to null.
                opt.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            });

            // Registration order among these helpers does not affect resolution, because the
            // container is only built after ConfigureServices returns; any dependency registered
            // anywhere here is available to every other registration.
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

            ConfigureAppSettings(services);

            ConfigureAuthentication(services);
            ConfigureAuthorization(services);

            ConfigureSwagger(services);

            ConfigureMediatR(services);

            ConfigureMediatRValidators(services);

            ConfigureHelpers(services);

            ConfigureSignalR(services);

            ConfigureManagers(services);

            // The hosted service is resolved from the root provider when the host starts and runs
            // for the host's lifetime. Every service its constructor needs must be registered
            // somewhere in this method.
            services.AddHostedService<EventBusHostedService>();

        }

        private static void ConfigureHelpers(IServiceCollection services)
        {
            // Transient: each resolution gets a new instance, so no state is shared between
            // callers.
            services.AddTransient<IStorageChecker, StorageChecker>();
            services.AddTransient<ICorePoolNameChecker, CorePoolNameChecker>();
            services.AddTransient<IStorageTypeValidatorFactory, StorageTypeValidatorFactory>();
            services.AddTransient<ICredentialsFileInputHelper, CredentialsFileInputHelper>();
        }

        private static void ConfigureMediatR(IServiceCollection services)
        {
            // Scans the gateway assembly for MediatR request handlers, so a handler added to this
            // assembly needs no registration here; handlers in other assemblies are not picked up.
            services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(Startup).Assembly));
            // The pipelines are registered by interface and injected explicitly, not found by
            // scanning. Being transient, each injection receives a fresh pipeline object.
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
        ///     Configure cross-cutting validators (eg. not a specific controller).
        /// </summary>
        private static void ConfigureMediatRValidators(IServiceCollection services)
        {
            // Registers every FluentValidation validator found in this assembly, using
            // FluentValidation's default scoped lifetime, so a validator instance lives for one
            // request.
            services.AddValidatorsFromAssembly(typeof(Startup).Assembly);
            // Each entry maps one command response type to the service that turns validation
            // failures into that response. A validated command whose response type has no entry
            // here has no such service to resolve.
            services.AddTransient<IValidationResultService<RequestResetPasswordCommandResponse>, ResetPasswordCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<ResetPasswordCommandResponse>, UpdateResetPasswordCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<ValidateResetPasswordCommandResponse>, ValidateResetPasswordCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<DeleteScansCommandResponse>, DeleteScansCommandValidatorResultService>();
            services.AddTransient<IValidationResultService<DeleteScanSchedulesCommandResponse>, DeleteScanSchedulesCommandValidatorResultService>();
        }

        private static void ConfigureUtils(IServiceCollection services)
        {
            // The file API singleton is registered before the factory helpers, but as with all
            // registrations here the order has no effect on resolution.
            services.AddSingleton<IFileApi, FileApi>();

            ConfigureRetryPolicyFactories(services);

            ConfigureFactories(services);
        }

        private static void ConfigureRetryPolicyFactories(IServiceCollection services)
        {
            // These two are built through a factory lambda so the constructor argument is fixed
            // here. The Box policy factory below is left for the container to construct.
            services.AddSingleton<IGraphApiRetryPolicyFactory, GraphApiRetryPolicyFactory>(_ => new GraphApiRetryPolicyFactory(false));
            services.AddSingleton<ISmbApiRetryPolicyFactory, SmbApiRetryPolicyFactory>(_ => new SmbApiRetryPolicyFactory(false));
            services.AddSingleton<IBoxRetryPolicyFactory, BoxRetryPolicyFactory>();
        }

        private static void ConfigureFactories(IServiceCollection services)
        {
            // Singletons: one instance is shared by all requests for the application's lifetime,
            // so any state these objects hold is shared across all users.
            services.AddSingleton<ILoginDelayHandler, LoginDelayHandler>();
            services.AddSingleton<IAuthTokenHelper, AuthTokenHelper>();
            services.AddSingleton<IManagedAesFactory, ManagedAesFactory>();
            services.AddSingleton<IHttpRequestReader, HttpRequestReader>();
            services.AddSingleton<IHttpClientHandlerFactory, HttpClientHandlerFactory>();
            services.AddSingleton<IRestClientFactory, RestClientFactory>();
            services.AddSingleton<IScanFactory, ScanFactory>();
            // Unlike the rest of this group, the usage retriever is transient, so each consumer
            // gets its own instance.
            services.AddTransient<ICorePoolStorageUsageRetriever, CorePoolStorageUsageRetriever>();
        }

        /// <summary>
        ///     Configures the import/export dependency injections.
        /// </summary>
        /// <param name="services">The collection of service definitions to add our dependencies to.</param>
        private static void ConfigureImportExport(IServiceCollection services)
        {
            // Both import services are singletons, so one upgrader and one version-upgrade factory
            // serve every import request.
            services.AddSingleton<IImportConfigVersionUpgradeFactory, ImportConfigVersionUpgradeFactory>();
            services.AddSingleton<IImportConfigUpgrader, ImportConfigUpgrader>();
        }

        private static void ConfigureEventBus(IServiceCollection services)
        {
            // The event bus factory and service are singletons, so every consumer, including the
            // hosted service if it takes them, shares the same instances.
            services.AddSingleton<IEventBusFactory, EventBusFactory>(); ;
            services.AddSingleton<IEventBusService, EventBusService>();
        }

        private static void ConfigureAudit(IServiceCollection services)
        {
            // One singleton log service per audited area; each is shared by all requests.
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

        private static void ConfigureLicense(IServiceCollection services)
        {
            // Licensing services are singletons, so the client and its factory are created once
            // and reused for every license check.
            services.AddSingleton<ILicenseClientFactory, LicenseClientFactory>();
            services.AddSingleton<ILicenseClient, LicenseClient>();
            services.AddSingleton<IStorageLicenseClient, StorageLicenseClient>();
            services.AddSingleton<IStorageToCountUsersForNewStorageRequestFactory, StorageToCountUsersForNewStorageRequestFactory>();
            services.AddSingleton<IGetLicenseValidationQuery, GetLicenseValidationQuery>();
        }

        private static void ConfigureValidators(IServiceCollection services)
        {
            // Validator factories and helpers are singletons, unlike the scoped FluentValidation
            // validators registered in ConfigureMediatRValidators.
            services.AddSingleton<IStorageValidatorFactory, StorageValidatorFactory>();
            services.AddSingleton<IValidateUserHelper, ValidateUserHelper>();
            services.AddSingleton<IBoxValidatorFactory, BoxValidatorFactory>();
            services.AddSingleton<ICoreTestFactory, CoreTestFactory>();
            services.AddSingleton<ILicenseStorageTypeValidationFactory, LicenseStorageTypeValidationFactory>();
        }

        private static void ConfigureCommandFactories(IServiceCollection services)
        {
            // Command factories are singletons and shared across requests.
            services.AddSingleton<ICommandFactory, CommandFactory>();
            services.AddSingleton<IProcessFileCommandFactory, ProcessFileCommandFactory>();
            services.AddSingleton<IUserCommandFactory, UserCommandFactory>();
            services.AddSingleton<IScanScheduleCommandFactory, ScanScheduleCommandFactory>();
            services.AddSingleton<IScanCommandFactory, ScanCommandFactory>();
            services.AddSingleton<ILicensingCommandFactory, LicensingCommandFactory>();
            services.AddSingleton<IStorageCommandFactory, StorageCommandFactory>();
            services.AddSingleton<IUpdateOtherStoragesCommandFactory, UpdateOtherStoragesCommandFactory>();
        }

        /// <summary>
        /// Query factories mirror the command factories: one shared instance each.
        /// </summary>
        private static void ConfigureQueryFactories(IServiceCollection services)
        {
            services.AddSingleton<IQueryFactory, QueryFactory>();
            services.AddSingleton<IScanScheduleQueryFactory, ScanScheduleQueryFactory>();
            services.AddSingleton<IUserQueryFactory, UserQueryFactory>();
            services.AddSingleton<IStorageIdentityQueryFactory, StorageIdentityQueryFactory>();
            services.AddSingleton<IVersionQueryFactory, VersionQueryFactory>();
        }

        private static void ConfigureStorageServices(IServiceCollection services)
        {
            // Shared storage factories and publishers are registered first; the per-backend
            // helpers called at the end add the AWS, OneDrive, Box and Azure Blob services.
            services.AddSingleton<IStorageFactory, StorageFactory>();
            services.AddSingleton<ISmbClientFactory, SmbClientFactory>();
            services.AddSingleton<IStorageUsersRetrieverFactory, StorageUsersRetrieverFactory>();
            services.AddSingleton<IStorageLocationsRetrieverFactory, StorageLocationsRetrieverFactory>();
            services.AddSingleton<INewUserRequestHelper, NewUserRequestHelper>();
            services.AddSingleton<IStorageEventPublisher, StorageEventPublisher>();
            services.AddSingleton<ISecurityChecklistEventPublisher, SecurityChecklistEventPublisher>();

            ConfigureAwsServices(services);
            ConfigureOneDriveServices(services);

            ConfigureBoxServices(services);

            ConfigureAzureBlobServices(services);
        }

        private static void ConfigureMetaDefenderCoreServices(IServiceCollection services)
        {
            services.AddSingleton<ICorePoolEventPublisher, CorePoolEventPublisher>();
            // The response-helpers factory is transient, while the event publisher beside it is a
            // singleton.
            services.AddTransient<IMetaDefenderCoreCommandResponseHelpersFactory, MetaDefenderCoreCommandResponseHelpersFactory>();
        }

        private static void ConfigureAwsServices(IServiceCollection services)
        {
            // The client factory and response-helper factory are singletons, while the credentials
            // validator is transient, giving a new instance per resolution.
            services.AddSingleton<IAmazonClientFactory, AmazonClientFactory>();
            services.AddTransient<IAmazonS3CredentialsValidator, AmazonS3CredentialsValidator>();
            services.AddSingleton<IAmazonResponseHelperFactory, AmazonResponseHelperFactory>();
        }

        /// <summary>
        /// Configures Cloud  related services.
        /// </summary>
        /// <param name="services"></param>
        private static void ConfigureFileFactories(IServiceCollection services)
        {
            // Factories for file information and file operations, including the OneDrive and Box
            // request factories used for those operations.
            services.AddSingleton<IFileInformationBuilderFactory, FileInformationBuilderFactory>();
            services.AddSingleton<IFileOperationsServiceFactory, FileOperationsServiceFactory>();
            services.AddSingleton<IOneDriveFileOperationsRequestsFactory, OneDriveFileOperationsRequestsFactory>();
            services.AddSingleton<IBoxFileOperationsRequestsFactory, BoxFileOperationsRequestsFactory>();
        }

        /// <summary>
        /// Configure Graph API related services used for OneDrive and SharePoint.
        /// </summary>
        /// <param name="services"></param>
        private static void ConfigureOneDriveServices(IServiceCollection services)
        {
            // All Graph request factories and the Graph client factory are singletons shared
            // across requests.
            services.AddSingleton<IUsersRequestsFactory, UsersRequestsFactory>();
            services.AddSingleton<IGroupsRequestsFactory, GroupsRequestsFactory>();
            services.AddSingleton<IDriveItemsRequestsFactory, DriveItemsRequestsFactory>();
            services.AddSingleton<IDriveRequestsFactory, DriveRequestsFactory>();
            services.AddSingleton<IGraphServiceClientFactory, GraphServiceClientFactory>();
        }

        /// <summary>
        /// Configure Box API related services.
        /// </summary>
        /// <param name="services"></param>
        private static void ConfigureBoxServices(IServiceCollection services)
        {
            // Every Box service here is transient, unlike the singleton factories of the OneDrive
            // and Azure Blob helpers, so each resolution creates a new instance.
            services.AddTransient<IBoxClientFactory, BoxClientFactory>();
            services.AddTransient<IBoxRequestsFactory, BoxRequestsFactory>();
            services.AddTransient<IBoxMetadataCloner, BoxMetadataCloner>();
            services.AddTransient<IBoxStorageHelper, BoxStorageHelper>();
            services.AddTransient<IBoxItemsRequestsFactory, BoxItemsRequestsFactory>();
            services.AddTransient<IBoxUsersRequestsFactory, BoxUsersRequestsFactory>();
            services.AddTransient<IBoxGroupsRequestsFactory, BoxGroupsRequestsFactory>();
        }

        private static void ConfigureAzureBlobServices(IServiceCollection services)
        {
            // The request, client and validator services are singletons; only the upload requests
            // factory is transient.
            services.AddSingleton<IAzureBlobRequestsFactory, AzureBlobRequestsFactory>();
            services.AddSingleton<IAzureBlobClientFactory, AzureBlobClientFactory>();
            services.AddSingleton<IAzureBlobClientValidatorService, AzureBlobClientValidatorService>();
            services.AddTransient<IBlobUploadRequestsFactory, BlobUploadRequestsFactory>();
        }

        /// <summary>
        /// Configure database providers to be used.
        /// </summary>
        /// <param name="services">Service collection to add providers to.</param>
        private static void ConfigureDatabaseProviders(IServiceCollection services)
        {
            // Created directly, outside the container, so that one database object and one retry
            // policy are passed to the provider factory and shared by every provider it exposes.
            var database = new MongoDatabase();
            IGenericProviderRetryPolicy providerRetryPolicy = new GenericProviderRetryPolicy();
            IProviderFactory providerFactory = new ProviderFactory(database, providerRetryPolicy);

            // The generic AddSingleton overload registers each instance under the property's
            // declared type, and consumers resolve it by that type. The container did not create
            // these instances, so it does not dispose them.
            services.AddSingleton(providerFactory.StorageProvider);
            services.AddSingleton(providerFactory.ScanProvider);
            services.AddSingleton(providerFactory.MetaDefenderCoreProvider);
            services.AddSingleton(providerFactory.FileProvider);
            services.AddSingleton(providerFactory.CdrFileMappingsProvider);
            services.AddSingleton(providerFactory.SmtpProvider);
            services.AddSingleton(providerFactory.EmailNotificationsProvider);
            services.AddSingleton(providerFactory.UserProvider);
            services.AddSingleton(providerFactory.RefreshTokenProvider);
            services.AddSingleton(providerFactory.OnboardingProvider);
            services.AddSingleton(providerFactory.RetentionProvider);
            services.AddSingleton(providerFactory.FileIdentityProvider);
            services.AddSingleton(providerFactory.SecurityChecklistProvider);
            services.AddSingleton(providerFactory.CorePoolProvider);
            services.AddSingleton(providerFactory.ResetTokenProvider);
            services.AddSingleton(providerFactory.ApiKeyProvider);
            services.AddSingleton(providerFactory.ScanCacheProvider);
            services.AddSingleton(providerFactory.SsoConfigProvider);
        }

        private static void ConfigureSignalR(IServiceCollection services)
        {
            services.AddSingleton<IHubEventHandlerFactory, HubEventHandlerFactory>();
            // Adds the SignalR services; the hub itself gets its route in Configure.
            services.AddSignalR();
            // The broadcaster is a singleton, so the same instance is shared by all callers.
            services.AddSingleton<ICdrRevertBroadcaster, CdrRevertBroadcaster>();
        }

        private static void ConfigureManagers(IServiceCollection services)
        {
            // The report and scan cache managers are singletons, so any state they hold is shared
            // by every request.
            services.AddSingleton<IReportManager, ReportManager>();
            services.AddSingleton<IScanCacheManager, ScanCacheManager>();
        }

        /// <summary>
        ///     This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        /// </summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // In Development the app shows detailed exception pages and allows a single local
            // browser origin with credentials. Credentials can be allowed only with named origins,
            // not a wildcard, so the origin must be listed.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage()
                    .UseCors((CorsPolicyBuilder builder) => builder.WithOrigins("http://localhost:4200").AllowAnyMethod().AllowCredentials()
                        .AllowAnyHeader());
            } else
            {
                // Outside Development no CORS middleware is added, so responses carry no CORS
                // headers; HSTS tells browsers to use HTTPS only for this host.
                app.UseHsts();
            }

            // Error handling is added first so it wraps everything after it. Routing must come
            // before authentication and authorization so the authorization step can see the
            // matched endpoint's policies, and endpoints must come after both.
            app.UseMiddleware(typeof(ErrorHandlingMiddleware))
                .UseRouting()
                .UseAuthentication()
                .UseAuthorization()
                .UseEndpoints(endpoints =>
                {
                    // Maps the attribute-routed controllers, so each controller's route comes from
                    // its own attributes.
                    endpoints.MapControllers();
                    // The hub is mapped after authentication and authorization, so connection
                    // requests to it pass through them as controller requests do.
                    endpoints.MapHub<FileHub>("/hubs/file");
                })
                .UseSwagger(c =>
                {
                    // With documentName "v1" from ConfigureSwagger, the JSON is served at
                    // api/docs/v1/swagger.json, the same path the UI endpoint below points to;
                    // renaming the document means changing both.
                    c.RouteTemplate = "api/docs/{documentName}/swagger.json";
                })
                .UseSwaggerUI(c =>
                {
                    c.SwaggerEndpoint("/api/docs/v1/swagger.json", "MetaDefender for Secure Storage API");

                    // The UI is served under api/docs, the same prefix as the JSON documents.
                    c.RoutePrefix = "api/docs";
                });
        }

        private void ConfigureAppSettings(IServiceCollection services)
        {
            // Bound as options, so consumers receive AppSettings through the options interfaces
            // instead of reading configuration themselves.
            IConfigurationSection secretsSection = Configuration.GetSection("AppSettings");
            services.Configure<AppSettings>(secretsSection);
        }

        private void ConfigureAuthentication(IServiceCollection services)
        {
            // The same section is read again as a plain object at registration time, because
            // authentication setup needs the values before the container is built.
            var client = new Authenticator(Configuration.GetSection("AppSettings").Get<AppSettings>(), services);
            client.AddAuthentication();
        }

        private static void ConfigureAuthorizationHandlers(IServiceCollection services)
        {
            // Several handlers are registered under the same interface. The authorization service
            // runs all of them for each requirement, and each handler acts only on the
            // requirements it handles.
            services.AddSingleton<IAuthorizationHandler, AdministratorRoleAuthorizationHandler>();
            services.AddSingleton<IAuthorizationHandler, ReadOnlyAdministratorRoleAuthorizationHandler>();
            services.AddSingleton<IAuthorizationHandler, EventBridgeServiceRoleAuthorizationHandler>();
        }

        private static void ConfigureAuthorization(IServiceCollection services)
        {
            // The handlers and the policies are registered together; a policy's requirement needs
            // a handler registered for it to succeed.
            ConfigureAuthorizationHandlers(services);

            services.AddAuthorization(options =>
            {
                // Policy names are plain strings that authorization attributes must match exactly;
                // each policy adds one requirement.
                options.AddPolicy("HasAdministrativePrivileges", policy =>
                    policy.Requirements.Add(new AdministratorRoleRequirement()));

                options.AddPolicy("HasReadOnlyPrivileges", policy =>
                    policy.Requirements.Add(new ReadOnlyAdministratorRoleRequirement()));

                options.AddPolicy("HasServicePrivileges", policy =>
                    policy.Requirements.Add(new EventBridgeServiceRoleRequirement()));
            });
        }

        private static void ConfigureSwagger(IServiceCollection services)
        {
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1",
                    new OpenApiInfo
                    {
                        Title = "MetaDefender for Secure Storage API",
                        Version = "v1",
                        Description = DocumentationHelper.GetApiDescription()
                    });
                // An HTTP scheme named "bearer", so the Swagger UI asks for just the token and
                // sends it as a Bearer authorization header.
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    Description = DocumentationHelper.GetAuthenticationDescription(),
                    Type = SecuritySchemeType.Http,
                    Scheme = "bearer"
                });

                // Applies the "Bearer" scheme to every operation; the Id must match the definition
                // name above. The scope list is empty because scopes apply only to OAuth-style
                // schemes.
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

                // An empty server URL makes requests from the UI relative to the host that serves
                // the document.
                c.AddServer(new OpenApiServer
                {
                    Url = string.Empty
                });

                // Lets Swashbuckle annotation attributes on controllers and models add to the
                // generated document.
                c.EnableAnnotations();
                // Schema ids carry the namespace before the usual id, as types of other parts share names with the
                // gateway's own (027's ExternalLoggerTypeDto).
                var schemaId = new Swashbuckle.AspNetCore.SwaggerGen.SchemaGeneratorOptions().SchemaIdSelector;
                // A type Report in namespace A.B whose default id is "Report" gets the id
                // "A.B.Report"; a type with no namespace gets ".Report", since a null namespace is
                // interpolated as an empty string.
                c.CustomSchemaIds(type => $"{type.Namespace}.{schemaId(type)}");
                // The enum description filter runs on the finished document after all operations
                // and schemas are generated.
                c.DocumentFilter<EnumDescriptionGenerator>();
            });
        }

    }
}
