/*
 * Reads and writes a tenant's configuration one section at a time, using the OcmConfigs shape.
 * GetConfig picks a fetcher by VPackConfigType. Most fetchers ask other services over the event
 * bus, but retention comes from a repository and the license from a MediatR query. Any fetcher
 * that gets a failed or empty reply throws FailedToRetrieveInformationException. ImportConfig
 * takes a supplied OcmConfigs, reads the current state through the same fetchers, compares the two
 * and publishes update, add and delete requests for whatever differs, then reports whether
 * anything changed. Every request carries the tenant id from the tenant provider, and imports act
 * as a fixed "System" user.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.ocm;
using Serilog;
using System.ComponentModel;
using System.Text.Json;

using DbQueryType = jalridex.mdss.discovery.DbQueryType;
namespace jalridex.mdcs.job.dispatcher
{
    /// <summary>
    /// Uses a primary constructor: the parameters are stored in the readonly fields below, and the
    /// methods reach the event bus, tenant provider, mediator and retention repository only through
    /// those fields.
    /// </summary>
    internal sealed class VPackConfigService(
        IEventBusService eventBusService,
        IEventBusTenantProvider eventBusTenantProvider,
        IMediator mediator,
        IRetentionConfigRepository retentionConfigRepository
    ) : IVPackConfigService
    {
        /// <summary>
        /// Each dependency is null-checked when the service is built. A missing registration
        /// therefore fails with ArgumentNullException at construction instead of on the first
        /// configuration request.
        /// </summary>
        private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        /// <summary>
        /// TenantId is read from this provider each time an event is built, not cached here. Each
        /// request therefore carries whatever tenant the provider reports at that moment.
        /// </summary>
        private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
        /// <summary>
        /// Used only by GetLicenseConfigs to send the license query.
        /// </summary>
        private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        /// <summary>
        /// Retention settings are read from this repository directly instead of over the event bus.
        /// </summary>
        private readonly IRetentionConfigRepository _retentionConfigRepository = retentionConfigRepository ?? throw new ArgumentNullException(nameof(retentionConfigRepository));
        /// <summary>
        /// Scan interval given to a workflow added by ImportWorkflows when the imported workflow
        /// has no ScanIntervalDays. The update path passes a null interval through as it is and
        /// does not use this value.
        /// </summary>
        private const int DefaultScanIntervalDays = 3;

        /// <summary>
        /// Returns an OcmConfigs in which only the requested section is filled by the matching
        /// fetcher. For example, Smtp fills only SmtpSettings. Cancellation is checked before any
        /// request goes out. Fetch failures reach the caller as exceptions, unlike ImportConfig,
        /// which catches them.
        /// </summary>
        public async Task<OcmConfigs> GetConfig(VPackConfigType configType, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (configType)
            {
                case VPackConfigType.Scanning:
                    // GetScanConfigs fills three properties at once: scan instances, scan pools
                    // and workflows.
                    return await GetScanConfigs(cancellationToken);
                case VPackConfigType.Storage:
                    return await GetStorageConfigs(cancellationToken);
                case VPackConfigType.Smtp:
                    return await GetSmtpConfigs(cancellationToken);
                case VPackConfigType.Notification:
                    return await GetNotificationConfigs(cancellationToken);
                case VPackConfigType.Retention:
                    return await GetRetentionConfigs(cancellationToken);
                case VPackConfigType.ExternalLoggers:
                    return await GetExternalLoggerConfigs(cancellationToken);
                case VPackConfigType.User:
                    return await GetUserConfigs(cancellationToken);
                // The license path goes through a member marked obsolete, so the warning is
                // suppressed around this call, as it is inside GetLicenseConfigs.
                case VPackConfigType.License:
#pragma warning disable CS0618 // Type or member is obsolete
                    return await GetLicenseConfigs(cancellationToken);
#pragma warning restore CS0618 // Type or member is obsolete
                // Any VPackConfigType value other than the eight handled above throws, and the
                // unsupported value appears in the message.
                default:
                    throw new ArgumentOutOfRangeException(nameof(configType), $"Config type: {configType} not supported");
            }
        }

        /// <summary>
        /// Returns true when at least one change request was published, and also when the import
        /// threw. It returns false when nothing differed, for the read-only User and License
        /// sections, and for unknown types. For example, SMTP settings that NeedsUpdate reports as
        /// equal give false, while a storage listing reply that is not Success throws inside the
        /// try and gives true. The cancellation check sits above the try, so it throws to the
        /// caller. An OperationCanceledException raised later inside the try is an Exception, so it
        /// is logged and returned as true.
        /// </summary>
        public async Task<bool> ImportConfig(VPackConfigType configType, OcmConfigs config, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Stays false unless a section importer reports a change or the catch below runs.
            bool areConfigsChanged = false;
            try
            {
                switch (configType)
                {
                    case VPackConfigType.Scanning:
                        areConfigsChanged = await ImportScanConfigs(config, cancellationToken);
                        break;
                    case VPackConfigType.Storage:
                        areConfigsChanged = await ImportStorageConfigs(config, cancellationToken);
                        break;
                    case VPackConfigType.Smtp:
                        areConfigsChanged = await ImportSmtpConfig(config, cancellationToken);
                        break;
                    case VPackConfigType.Notification:
                        areConfigsChanged = await ImportNotificationConfigs(config, cancellationToken);
                        break;
                    case VPackConfigType.Retention:
                        areConfigsChanged = await ImportRetentionConfigs(config, cancellationToken);
                        break;
                    case VPackConfigType.ExternalLoggers:
                        areConfigsChanged = await ImportExternalLoggerConfigs(config, cancellationToken);
                        break;
                    // User and License can be fetched by GetConfig but not imported: both fall
                    // through to break and leave the result false.
                    case VPackConfigType.User:
                    case VPackConfigType.License:
                        break;
                    default:
                        // An unknown type is logged, not thrown, so the caller gets false.
                        Serilog.Log.Error("Config type not supported");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any importer end here, including the
                // FailedToRetrieveInformationException thrown by the fetchers used to read the
                // current state.
                Serilog.Log.Error(ex, "Failed to import OCM configuration");
                // A failure is reported the same way as a change. Importers send their requests
                // one at a time, so requests sent before the exception have already gone out when
                // true is returned.
                areConfigsChanged = true;
            }

            return areConfigsChanged;
        }

        /// <summary>
        /// Sends three RPCs for scan instances, scan pools and workflows without awaiting each one,
        /// so they run at the same time, then waits for all of them. Every reply must be Success
        /// and carry a non-null list. Otherwise the method logs and throws
        /// FailedToRetrieveInformationException. A faulted or cancelled RPC task makes Task.WhenAll
        /// throw before that check is reached.
        /// </summary>
        private async Task<OcmConfigs> GetScanConfigs(CancellationToken cancellationToken)
        {
            // Each event carries the tenant id so the replying service answers for this tenant
            // only.
            Task<GetScanInstancesRpcResponse> scanInstancesTask = _eventBusService.PublishRpc<GetScanInstancesEvent, GetScanInstancesRpcResponse>(
                new GetScanInstancesEvent
                {
                    TenantId = _eventBusTenantProvider.TenantId
                },
                cancellationToken);

            Task<GetScanPoolsRpcResponse> scanPoolsTask = _eventBusService.PublishRpc<GetScanPoolsEvent, GetScanPoolsRpcResponse>(
                new GetScanPoolsEvent
                {
                    TenantId = _eventBusTenantProvider.TenantId
                },
                cancellationToken);

            Task<GetWorkflowsRpcResponse> workflowsResponseTask = _eventBusService.PublishRpc<GetWorkflowsEvent, GetWorkflowsRpcResponse>(
                new GetWorkflowsEvent
                {
                    TenantId = _eventBusTenantProvider.TenantId
                },
                cancellationToken);

            // The tasks are passed in a different order from their creation, but that order does
            // not matter here: WhenAll only waits for all three to finish.
            await Task.WhenAll(scanPoolsTask, scanInstancesTask, workflowsResponseTask);

            // All three tasks have already completed, so these awaits only unwrap the results and
            // rethrow nothing new.
            GetScanPoolsRpcResponse scanPoolsResponse = await scanPoolsTask;
            GetScanInstancesRpcResponse scanInstancesResponse = await scanInstancesTask;
            GetWorkflowsRpcResponse workflowsResponse = await workflowsResponseTask;
            // One failed or empty reply rejects the whole section. Partial scan data is never
            // returned.
            if (scanPoolsResponse.Result != RpcResponse.ResultType.Success || scanPoolsResponse.ScanPools == null ||
                scanInstancesResponse.Result != RpcResponse.ResultType.Success || scanInstancesResponse.ScanInstances == null ||
                workflowsResponse.Result != RpcResponse.ResultType.Success || workflowsResponse.Workflows == null)
            {
                Log.Error("Failed to retrieve complete workflow information");
                throw new FailedToRetrieveInformationException("Failed to retrieve complete workflow information");
            }

            // ScanInstances and ScanPools are passed on as received. Workflows is a deferred
            // Select, so the copy into WorkflowVPackDto runs each time the sequence is enumerated,
            // not once here. ImportWorkflows enumerates it repeatedly while comparing.
            return new OcmConfigs
            {
                ScanInstances = scanInstancesResponse.ScanInstances,
                Workflows = workflowsResponse.Workflows.Select(workflow => new WorkflowVPackDto
                {
                    Id = workflow.Id,
                    Name = workflow.Name,
                    ScanPoolId = workflow.ScanPoolId,
                    IsIdentityScanningEnabled = workflow.IsIdentityScanningEnabled,
                    ScanIntervalDays = workflow.ScanIntervalDays,
                    ScanProcessFlow = workflow.ScanProcessFlow,
                    FailOverScanPoolId = workflow.FailOverScanPoolId,
                    Rules = workflow.Rules,
                    UserAgent = workflow.UserAgent,
                    Type = workflow.Type
                }),
                ScanPools = scanPoolsResponse.ScanPools
            };
        }

        /// <summary>
        /// Makes two RPCs one after the other: first every storage, then every account. Each reply
        /// returns its list as JSON text in ListContent, which is parsed with JsonParser. A reply
        /// that is not Success throws FailedToRetrieveInformationException. The storages are then
        /// joined to accounts by AccountId to attach credentials.
        /// </summary>
        private async Task<OcmConfigs> GetStorageConfigs(CancellationToken cancellationToken)
        {
            // Checked before the first RPC so a cancelled caller sends nothing.
            cancellationToken.ThrowIfCancellationRequested();
            StorageDbQueryRpcResponse storageListResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent
            {
                DbQueryType = StorageDbQueryType.EnumerateAll,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
            if (storageListResponse.Result != RpcResponse.ResultType.Success)
            {
                throw new FailedToRetrieveInformationException("Failed to retrieve all storages for VPack.");
            }
            
            // A null parse result counts as a failure and throws, the same as a failed reply.
            var storageEntries = JsonParser<NewStorage>.DeserializeCollection(storageListResponse.ListContent) ?? throw new FailedToRetrieveInformationException("Failed to deserialize all storages for VPack.");
            
            AccountDbQueryRpcResponse accountListResponse = await _eventBusService.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(new AccountDbQueryEvent
            {
                DbQueryType = DbQueryType.EnumerateAll,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
            if (accountListResponse.Result != RpcResponse.ResultType.Success)
            {
                throw new FailedToRetrieveInformationException("Failed to retrieve all accounts for VPack.");
            }
                
            var accountsEntries = JsonParser<AccountWithNewStoragesDto>.DeserializeCollection(accountListResponse.ListContent);
            
            // Storages is a deferred Select too, so the account lookup for each storage runs when
            // the result is enumerated. For example, a storage with AccountId "a1" and an account
            // list holding an entry with Id "a1" gets that account's Credentials. A storage whose
            // AccountId matches no account gets null Credentials. The storage type object is split
            // into separate vendor and protocol fields.
            return new OcmConfigs
            {
                Storages = storageEntries.Select(entry => new StorageVPackDto
                {
                    Id = entry.Id,
                    Name = entry.Name,
                    StorageVendorType = entry.StorageType.VendorType,
                    StorageProtocolType = entry.StorageType.ProtocolType,
                    StorageClientId = entry.ClientId,
                    Source = entry.Source,
                    Credentials = accountsEntries.FirstOrDefault(o => o.Id == entry.AccountId)?.Credentials,
                    GroupId = entry.GroupId,
                    AccountId = entry.AccountId,
                    WorkflowId = entry.WorkflowId,
                    StorageStatus = entry.StorageStatus,
                    StorageFunctionality = entry.StorageFunctionality
                })
            };
        }

        /// <summary>
        /// Requires a Success reply with a non-null SmtpConfig, otherwise logs and throws. The
        /// reply is converted by GetSmtpDto.
        /// </summary>
        private async Task<OcmConfigs> GetSmtpConfigs(CancellationToken cancellationToken)
        {
            GetSmtpConfigRpcResponse getSmtpRpcResponse = await _eventBusService.PublishRpc<GetSmtpConfigEvent, GetSmtpConfigRpcResponse>(new GetSmtpConfigEvent
            {
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
            if (getSmtpRpcResponse.Result != RpcResponse.ResultType.Success || getSmtpRpcResponse.SmtpConfig == null)
            {
                Log.Error("Failed to retrieve complete SMTP configuration information");
                throw new FailedToRetrieveInformationException("Failed to retrieve complete SMTP configuration information");
            }

            return new OcmConfigs
            {
                SmtpSettings = GetSmtpDto(getSmtpRpcResponse.SmtpConfig)
            };
        }

        /// <summary>
        /// Requires a Success reply with a non-null NotificationsConfig. GetNotificationsDto then
        /// replaces any missing nested part with defaults, so the returned settings always have
        /// every section present.
        /// </summary>
        private async Task<OcmConfigs> GetNotificationConfigs(CancellationToken cancellationToken)
        {
            GetNotificationsConfigRpcResponse getNotificationsRpcResponse = await _eventBusService.PublishRpc<GetNotificationsConfigEvent, GetNotificationsConfigRpcResponse>(new GetNotificationsConfigEvent
            {
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
            if (getNotificationsRpcResponse.Result != RpcResponse.ResultType.Success || getNotificationsRpcResponse.NotificationsConfig == null)
            {
                Log.Error("Failed to retrieve complete notifications configuration information");
                throw new FailedToRetrieveInformationException("Failed to retrieve complete notifications configuration information");
            }

            return new OcmConfigs
            {
                NotificationsSettings = GetNotificationsDto(getNotificationsRpcResponse.NotificationsConfig)
            };
        }

        /// <summary>
        /// No event bus call is made here. The first record from the retention repository is used,
        /// and no record at all is treated as a failure and throws.
        /// </summary>
        private async Task<OcmConfigs> GetRetentionConfigs(CancellationToken cancellationToken)
        {
            RetentionConfig? getRetentionRpcResponse =
                await _retentionConfigRepository.GetFirst(cancellationToken);

            if (getRetentionRpcResponse == null)
            {
                Log.Error("Failed to retrieve complete retention configuration information");
                throw new FailedToRetrieveInformationException("Failed to retrieve complete retention configuration information");
            }

            return new OcmConfigs
            {
                RetentionSettings = GetRetentionDto(getRetentionRpcResponse)
            };
        }

        /// <summary>
        /// Only Result is checked on this reply. The entry list is converted below.
        /// </summary>
        private async Task<OcmConfigs> GetExternalLoggerConfigs(CancellationToken cancellationToken)
        {
            RetrieveExternalLoggersRpcResponse retrieveExternalLoggersResponse = await _eventBusService.PublishRpc<RetrieveExternalLoggersRpcEvent, RetrieveExternalLoggersRpcResponse>(
                new RetrieveExternalLoggersRpcEvent
                {
                    TenantId = _eventBusTenantProvider.TenantId
                },
                cancellationToken);

            if (retrieveExternalLoggersResponse.Result != RpcResponse.ResultType.Success)
            {
                Log.Error("Failed to retrieve complete external logger configuration information");
                throw new FailedToRetrieveInformationException("Failed to retrieve complete external logger configuration information");
            }

            // An empty entry list becomes a shared empty array. Otherwise the value is the
            // deferred projection from GetExternalLoggersDto. An unsupported connection-settings
            // type in that projection throws only when the result is first enumerated, not inside
            // this method.
            return new OcmConfigs
            {
                ExternalLoggers = retrieveExternalLoggersResponse.Entries.ToList().Count == 0
                    ? Array.Empty<ExternalLoggerConfigDto>()
                    : GetExternalLoggersDto(retrieveExternalLoggersResponse)
            };
        }

        /// <summary>
        /// StartIndex 0 with Count int.MaxValue asks for every active user in a single page. The
        /// reply entries are returned unchanged, and a null list counts as a failure.
        /// </summary>
        private async Task<OcmConfigs> GetUserConfigs(CancellationToken cancellationToken)
        {
            GetUsersRpcResponse getUsersResponse = await _eventBusService.PublishRpc<GetUsersRpcEvent, GetUsersRpcResponse>(new GetUsersRpcEvent
            {
                Type = UsersQueryType.AllActiveUsers,
                StartIndex = 0,
                Count = int.MaxValue,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

            if (getUsersResponse.Result != RpcResponse.ResultType.Success || getUsersResponse.UserEntries == null)
            {
                Log.Error("Failed to retrieve complete user configuration information");
                throw new FailedToRetrieveInformationException("Failed to retrieve complete user configuration information");
            }

            return new OcmConfigs
            {
                Users = getUsersResponse.UserEntries
            };
        }

        /// <summary>
        /// Sends GetLicenseQueryRequest through MediatR and treats a null response as a failure.
        /// Otherwise the response is converted by GetLicenseDto, which keeps validation details
        /// only when present.
        /// </summary>
        private async Task<OcmConfigs> GetLicenseConfigs(CancellationToken cancellationToken)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            GetLicenseQueryResponse? getLicenseResponse = await _mediator.Send(new GetLicenseQueryRequest(), cancellationToken);
#pragma warning restore CS0618 // Type or member is obsolete

            if (getLicenseResponse == null)
            {
                Log.Error("Failed to retrieve complete license information");
                throw new FailedToRetrieveInformationException("Failed to retrieve complete license information");
            }

            return new OcmConfigs
            {
                LicenseSettings = GetLicenseDto(getLicenseResponse)
            };
        }
        
        /// <summary>
        /// Reads the current storages directly as NewStorage records instead of through
        /// GetStorageConfigs, so no account lookup is made. ImportStorages compares those records
        /// with the imported StorageVPackDto entries.
        /// </summary>
        private async Task<bool> ImportStorageConfigs(OcmConfigs config, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            StorageDbQueryRpcResponse storageListResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent
            {
                DbQueryType = StorageDbQueryType.EnumerateAll,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
            if (storageListResponse.Result != RpcResponse.ResultType.Success)
            {
                throw new FailedToRetrieveInformationException("Failed to retrieve all storages for VPack.");
            }
            
            var currentStorages = JsonParser<NewStorage>.DeserializeCollection(storageListResponse.ListContent) ?? throw new FailedToRetrieveInformationException("Failed to deserialize all storages for VPack.");

            // Every change request from an import names this fixed user, with id and name both
            // "System". The other section importers build the same UserInfo.
            var userInfo = new UserInfo
            {
                UserId = "System",
                UserName = "System"
            };

            // When the import has no Storages, the || short-circuits: true is returned without
            // calling ImportStorages and without publishing anything. Otherwise the result is
            // whether ImportStorages sent any request.
            return config.Storages == null || await ImportStorages(currentStorages, config.Storages, userInfo, cancellationToken);
        }

        /// <summary>
        /// Reads the current state with GetScanConfigs, which throws when any of the three lists is
        /// missing. ImportConfig catches that and reports true.
        /// </summary>
        private async Task<bool> ImportScanConfigs(OcmConfigs config, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            OcmConfigs currentConfig = await GetScanConfigs(cancellationToken);

            var userInfo = new UserInfo
            {
                UserId = "System",
                UserName = "System"
            };

            if (currentConfig.Workflows == null || currentConfig.ScanInstances == null || currentConfig.ScanPools == null)
            {
                return false;
            }
            
            // An import missing any one of workflows, instances or pools publishes nothing and
            // reports true. The single-object sections use the same rule.
            if (config.Workflows == null || config.ScanInstances == null || config.ScanPools == null)
            {
                return true;
            }

            // Pools are imported first, then instances, then workflows. Instances and workflows
            // carry ScanPoolId values, so pool requests go out before the items that name pools.
            // Each result is awaited into its own variable before the ||, so all three importers
            // always run even when an earlier one reported a change.
            bool areScanPoolsChanged = await ImportScanPools(currentConfig.ScanPools, config.ScanPools, userInfo, cancellationToken);
            bool areScanInstancesChanged = await ImportScanInstances(currentConfig.ScanInstances, config.ScanInstances, userInfo, cancellationToken);
            bool areWorkflowsChanged = await ImportWorkflows(currentConfig.Workflows, config.Workflows, userInfo, cancellationToken);

            return areScanPoolsChanged || areScanInstancesChanged || areWorkflowsChanged;
        }

        /// <summary>
        /// Same shape as the notification and retention importers: read the current settings,
        /// return false when they are missing, return true when the import lacks the section, and
        /// otherwise let ImportSmtp decide.
        /// </summary>
        private async Task<bool> ImportSmtpConfig(OcmConfigs config, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            OcmConfigs currentConfig = await GetSmtpConfigs(cancellationToken);

            var userInfo = new UserInfo
            {
                UserId = "System",
                UserName = "System"
            };

            if (currentConfig.SmtpSettings == null)
            {
                return false;
            }
            if (config.SmtpSettings == null)
            {
                return true;
            }

            return await ImportSmtp(currentConfig.SmtpSettings, config.SmtpSettings, userInfo, cancellationToken);
        }

        /// <summary>
        /// Reads the current notification settings, which GetNotificationsDto has already filled
        /// with defaults, then follows the same null rules as the SMTP import before handing off to
        /// ImportNotifications.
        /// </summary>
        private async Task<bool> ImportNotificationConfigs(OcmConfigs config, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            OcmConfigs currentConfig = await GetNotificationConfigs(cancellationToken);

            var userInfo = new UserInfo
            {
                UserId = "System",
                UserName = "System"
            };

            if (currentConfig.NotificationsSettings == null)
            {
                return false;
            }
            if (config.NotificationsSettings == null)
            {
                return true;
            }

            return await ImportNotifications(currentConfig.NotificationsSettings, config.NotificationsSettings, userInfo, cancellationToken);
        }

        /// <summary>
        /// GetRetentionConfigs throws when the repository holds no record, so the false branch
        /// below is reached only if the DTO itself comes back null. The thrown case is reported as
        /// true by ImportConfig.
        /// </summary>
        private async Task<bool> ImportRetentionConfigs(OcmConfigs config, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            OcmConfigs currentConfig = await GetRetentionConfigs(cancellationToken);

            var userInfo = new UserInfo
            {
                UserId = "System",
                UserName = "System"
            };

            if (currentConfig.RetentionSettings == null)
            {
                return false;
            }
            if (config.RetentionSettings == null)
            {
                return true;
            }

            return await ImportRetention(currentConfig.RetentionSettings, config.RetentionSettings, userInfo, cancellationToken);
        }

        /// <summary>
        /// No UserInfo is built here. The ModifyExternalLoggerRpcEvent helpers fill only the
        /// operation, the config and the tenant id.
        /// </summary>
        private async Task<bool> ImportExternalLoggerConfigs(OcmConfigs config, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            OcmConfigs currentConfig = await GetExternalLoggerConfigs(cancellationToken);

            // The current list from GetExternalLoggerConfigs is an empty array or a projection, so
            // an empty logger list still reaches ImportExternalLoggers. That lets an import add
            // loggers to a tenant that has none.
            if (currentConfig.ExternalLoggers == null)
            {
                return false;
            }
            if (config.ExternalLoggers == null)
            {
                return true;
            }

            return await ImportExternalLoggers(currentConfig.ExternalLoggers, config.ExternalLoggers, cancellationToken);
        }

        /// <summary>
        /// Publishes one full SMTP update, built entirely from the imported values, only when
        /// NeedsUpdate reports a difference. The reply is not inspected: true means a request was
        /// sent, not that it was applied.
        /// </summary>
        private async Task<bool> ImportSmtp(SmtpVPackDto currentSmtp, SmtpVPackDto updatedSmtp, UserInfo userInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (currentSmtp.NeedsUpdate(updatedSmtp))
            {
                await _eventBusService.PublishRpc<UpdateVPackSmtpEvent, UpdateVPackSmtpRpcResponse>(new UpdateVPackSmtpEvent
                {
                    SmtpParameters = new VPackSmtpParameters
                    {
                        Host = updatedSmtp.Host,
                        Port = updatedSmtp.Port,
                        BaseUrl = updatedSmtp.BaseUrl,
                        SenderAddress = updatedSmtp.SenderAddress,
                        SenderName = updatedSmtp.SenderName,
                        Domain = updatedSmtp.Domain,
                        Username = updatedSmtp.Username,
                        Password = updatedSmtp.Password,
                        SecureSocketOption = updatedSmtp.SecureSocketOption,
                        IgnoreCertWarnings = updatedSmtp.IgnoreCertWarnings,
                        IsSmtpEnabled = updatedSmtp.IsSmtpEnabled
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the imported notification settings, nested section by nested section, into a new
        /// DTO for the update event, and only when NeedsUpdate reports a difference. The
        /// null-forgiving operators assume the import carries every nested section. A missing one
        /// throws NullReferenceException, which ImportConfig logs and reports as true.
        /// </summary>
        private async Task<bool> ImportNotifications(NotificationsConfigDto currentNotifications, NotificationsConfigDto updatedNotifications, UserInfo userInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (currentNotifications.NeedsUpdate(updatedNotifications))
            {
                await _eventBusService.PublishRpc<UpdateVPackNotificationsEvent, UpdateVPackNotificationsRpcResponse>(new UpdateVPackNotificationsEvent
                {
                    NotificationsParameters = new NotificationsConfigDto
                    {
                        EmailNotificationsConfig = new EmailNotificationsConfigDto
                        {
                            GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfigDto
                            {
                                IsEnabled = updatedNotifications.EmailNotificationsConfig!.GeneratedReportNotificationsConfig!.IsEnabled,
                                RecipientsType = updatedNotifications.EmailNotificationsConfig!.GeneratedReportNotificationsConfig!.RecipientsType
                            },
                            UserRequestNotificationsConfig = new UserRequestNotificationsConfigDto
                            {
                                IsEnabled = updatedNotifications.EmailNotificationsConfig!.UserRequestNotificationsConfig!.IsEnabled
                            },
                            BlockedFileNotificationsConfig = new BlockedFileNotificationsConfigDto
                            {
                                IsEnabled = updatedNotifications.EmailNotificationsConfig!.BlockedFileNotificationsConfig!.IsEnabled,
                                RecipientsType = updatedNotifications.EmailNotificationsConfig!.BlockedFileNotificationsConfig!.RecipientsType
                            }
                        },
                        WebhookNotificationsConfig = new WebhookNotificationsConfigDto
                        {
                            ScanCompletedNotificationsConfig = new ScanCompletedNotificationsConfigDto
                            {
                                IsEnabled = updatedNotifications.WebhookNotificationsConfig!.ScanCompletedNotificationsConfig!.IsEnabled
                            },
                            FileScannedNotificationConfig = new FileScannedNotificationConfigDto
                            {
                                IsEnabled = updatedNotifications.WebhookNotificationsConfig!.FileScannedNotificationConfig!.IsEnabled,
                                NotificationScope = updatedNotifications.WebhookNotificationsConfig!.FileScannedNotificationConfig!.NotificationScope
                            },
                            DestinationAddress = updatedNotifications.WebhookNotificationsConfig.DestinationAddress,
                            Headers = updatedNotifications.WebhookNotificationsConfig.Headers,
                            RequestType = updatedNotifications.WebhookNotificationsConfig.RequestType
                        }
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the audit days plus the report and RTP history retention settings from the import
        /// when NeedsUpdate reports a difference. Both nested configurations are read without null
        /// checks, so an import missing one throws and ImportConfig reports true.
        /// </summary>
        private async Task<bool> ImportRetention(RetentionConfigDto currentRetention, RetentionConfigDto updatedRetention, UserInfo userInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (currentRetention.NeedsUpdate(updatedRetention))
            {
                await _eventBusService.PublishRpc<UpdateVPackRetentionEvent, UpdateVPackRetentionRpcResponse>(new UpdateVPackRetentionEvent
                {
                    RetentionParameters = new RetentionConfigDto
                    {
                        RetentionAuditDays = updatedRetention.RetentionAuditDays,
                        ReportRetentionConfiguration = new ReportRetentionDto
                        {
                            IsEnabled = updatedRetention.ReportRetentionConfiguration.IsEnabled,
                            RetentionDays = updatedRetention.ReportRetentionConfiguration.RetentionDays
                        },
                        RtpHistoryRetentionConfiguration = new ReportRetentionDto
                        {
                            IsEnabled = updatedRetention.RtpHistoryRetentionConfiguration.IsEnabled,
                            RetentionDays = updatedRetention.RtpHistoryRetentionConfiguration.RetentionDays
                        }
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares current and imported external loggers by Id and sorts them into four lists:
        /// status-only changes, connection-settings changes, additions and deletions. Each entry
        /// becomes one ModifyExternalLoggerRpcEvent. For example, with current {A enabled, B} and
        /// an import of {A disabled with the same settings, C}, A goes to the status list, C is
        /// added and B is deleted: three requests, and the result is true.
        /// </summary>
        private async Task<bool> ImportExternalLoggers(IEnumerable<ExternalLoggerConfigDto> currentExternalLoggers, IEnumerable<ExternalLoggerConfigDto> updatedExternalLoggers, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Both sides are materialized once. An unsupported connection-settings type in the
            // current projection throws here, before any request is sent.
            var updatedExternalLoggersList = updatedExternalLoggers.ToList();
            var current = currentExternalLoggers.ToList();
            // Status-only list: same Id, a different enabled flag and unchanged connection
            // settings. A lighter UpdateStatus request is enough for these.
            var enabledStatusUpdateList = updatedExternalLoggersList
                .Where(updated => current.Any(current => updated.Id == current.Id && current.HasEnabledStatusChanged(updated) && !current.HasConnectionSettingsChanged(updated)))
                .ToList();
            // A logger goes into this list whenever its connection settings changed. The full
            // update also carries the enabled flag, so such a logger is left out of the status
            // list. Each logger therefore gets at most one modify request per import.
            var connectionSettingsUpdateList = updatedExternalLoggersList
                .Where(updated => current.Any(current => updated.Id == current.Id && current.HasConnectionSettingsChanged(updated)))
                .ToList();
            // Loggers whose Id is absent from the current list are new. Their Add request is sent
            // with a null Id.
            var addList = updatedExternalLoggersList
                .Where(updated => current.All(current => updated.Id != current.Id))
                .ToList();
            // Current loggers whose Id does not appear in the import are deleted. An import with
            // an empty list therefore deletes every current logger.
            var deleteList = current
                .Where(current => updatedExternalLoggersList.All(updated => current.Id != updated.Id))
                .ToList();

            // Requests go out in order: status updates, full updates, additions, deletions. Each
            // is awaited before the next, so an exception stops the rest while earlier requests
            // stay sent.
            foreach (ExternalLoggerConfigDto item in enabledStatusUpdateList)
            {
                await _eventBusService.PublishRpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(
                    CreateExternalLoggerStatusUpdateRequest(item), cancellationToken);
            }
            foreach (ExternalLoggerConfigDto item in connectionSettingsUpdateList)
            {
                await _eventBusService.PublishRpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(
                    CreateExternalLoggerRequest(item, ExternalLoggerOperationType.Update), cancellationToken);
            }
            foreach (ExternalLoggerConfigDto item in addList)
            {
                await _eventBusService.PublishRpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(
                    CreateExternalLoggerRequest(item, ExternalLoggerOperationType.Add), cancellationToken);
            }
            foreach (ExternalLoggerConfigDto item in deleteList)
            {
                await _eventBusService.PublishRpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(
                    CreateExternalLoggerDeleteRequest(item.Id), cancellationToken);
            }

            // True if any of the four lists had entries. Replies are not checked, so this counts
            // requests sent.
            return enabledStatusUpdateList.Count > 0 || connectionSettingsUpdateList.Count > 0 || addList.Count > 0 || deleteList.Count > 0;
        }

        /// <summary>
        /// Compares scan pools by Id. A pool that matches and for which NeedsUpdate reports a
        /// difference is updated, a pool whose Id is unknown is added, and a current pool missing
        /// from the import is deleted. The import list is materialized once, while currentScanPools
        /// is walked once for each imported pool. If the import repeats an Id, each repeat produces
        /// its own update or add request.
        /// </summary>
        private async Task<bool> ImportScanPools(IEnumerable<ScanPoolDto> currentScanPools, IEnumerable<ScanPoolDto> updatedScanPools, UserInfo userInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var updatedScanPoolsList = updatedScanPools.ToList();
            
            var updateList = updatedScanPoolsList
                .Where(updated => currentScanPools.Any(current => updated.Id == current.Id && current.NeedsUpdate(updated)))
                .ToList();
            var addList = updatedScanPoolsList
                .Where(updated => currentScanPools.All(current => updated.Id != current.Id))
                .ToList();
            // TrueForAll on the materialized list has the same meaning as All: a current pool is
            // deleted only if no imported pool shares its Id.
            var deleteList = currentScanPools.Where(current => updatedScanPoolsList.TrueForAll(updated => current.Id != updated.Id)).ToList();

            foreach (ScanPoolDto scanPool in updateList)
            {
                // The update request carries only the pool Name, whatever other fields differ.
                await _eventBusService.PublishRpc<UpdateScanPoolEvent, UpdateScanPoolRpcResponse>(new UpdateScanPoolEvent
                {
                    ScanPoolId = scanPool.Id,
                    ScanPool = new UpdateScanPoolDto
                    {
                        Name = scanPool.Name
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            foreach (ScanPoolDto scanPool in addList)
            {
                // The add request carries the name, default flag and pool type, but no Id.
                await _eventBusService.PublishRpc<AddScanPoolEvent, AddScanPoolRpcResponse>(new AddScanPoolEvent
                {
                    ScanPool = new AddScanPoolDto
                    {
                        Name = scanPool.Name,
                        IsDefault = scanPool.IsDefault,
                        ScanPoolType = scanPool.ScanPoolType
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            // Deletions are sent last, after every update and add for pools.
            foreach (ScanPoolDto scanPool in deleteList)
            {
                await _eventBusService.PublishRpc<DeleteScanPoolEvent, DeleteScanPoolRpcResponse>(new DeleteScanPoolEvent
                {
                    ScanPoolId = scanPool.Id,
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            return updateList.Count > 0 || deleteList.Count > 0 || addList.Count > 0;
        }

        /// <summary>
        /// Uses the same Id-based compare and the same update, add and delete order as
        /// ImportScanPools, applied to scan instances.
        /// </summary>
        private async Task<bool> ImportScanInstances(IEnumerable<ScanInstanceDto> currentScanInstances, IEnumerable<ScanInstanceDto> updatedScanInstances, UserInfo userInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var updatedScanInstancesList = updatedScanInstances.ToList();
            
            var updateList = updatedScanInstancesList
                .Where(updated => currentScanInstances.Any(current => updated.Id == current.Id && current.NeedsUpdate(updated)))
                .ToList();
            var addList = updatedScanInstancesList
                .Where(updated => currentScanInstances.All(current => updated.Id != current.Id))
                .ToList();
            var deleteList = currentScanInstances.Where(current => updatedScanInstancesList.TrueForAll(updated => current.Id != updated.Id)).ToList();

            foreach (ScanInstanceDto scanInstance in updateList)
            {
                // The update request carries only ApiKey, Timeout and Url. ScanPoolId and the
                // instance type are sent only when an instance is added.
                await _eventBusService.PublishRpc<UpdateScanInstanceEvent, UpdateScanInstanceRpcResponse>(new UpdateScanInstanceEvent
                {
                    ScanInstanceId = scanInstance.Id,
                    ScanInstance = new UpdateScanInstanceDto
                    {
                        ApiKey = scanInstance.ApiKey,
                        Timeout = scanInstance.Timeout,
                        Url = scanInstance.Url
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            foreach (ScanInstanceDto scanInstance in addList)
            {
                // Added instances keep the ScanPoolId given in the import, which refers to a pool
                // handled by the pool import that ran just before.
                await _eventBusService.PublishRpc<AddScanInstanceEvent, AddScanInstanceRpcResponse>(new AddScanInstanceEvent
                {
                    ScanInstance = new AddScanInstanceDto
                    {
                        ApiKey = scanInstance.ApiKey,
                        Timeout = scanInstance.Timeout,
                        Url = scanInstance.Url,
                        ScanPoolId = scanInstance.ScanPoolId,
                        ScanInstanceType = scanInstance.ScanInstanceType
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            foreach (ScanInstanceDto scanInstance in deleteList)
            {
                await _eventBusService.PublishRpc<DeleteScanInstanceEvent, DeleteScanInstanceRpcResponse>(new DeleteScanInstanceEvent
                {
                    ScanInstanceId = scanInstance.Id,
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            return updateList.Count > 0 || deleteList.Count > 0 || addList.Count > 0;
        }

        /// <summary>
        /// Compares workflows by Id with NeedsUpdate. currentWorkflows comes from the deferred
        /// projection in GetScanConfigs, so each Any or All below runs that projection again over
        /// the reply's workflows.
        /// </summary>
        private async Task<bool> ImportWorkflows(IEnumerable<WorkflowVPackDto> currentWorkflows, IEnumerable<WorkflowVPackDto> updatedWorkflows, UserInfo userInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var updatedWorkflowsList = updatedWorkflows.ToList();
            
            var updateList = updatedWorkflowsList
                .Where(updated => currentWorkflows.Any(current => updated.Id == current.Id && current.NeedsUpdate(updated)))
                .ToList();
            var addList = updatedWorkflowsList
                .Where(updated => currentWorkflows.All(current => updated.Id != current.Id))
                .ToList();
            var deleteList = currentWorkflows.Where(current => updatedWorkflowsList.TrueForAll(updated => current.Id != updated.Id)).ToList();

            foreach (WorkflowVPackDto workflow in updateList)
            {
                // FailOverDisabled is derived from the failover id. A null id gives null > 0,
                // which is false, negated to true. An empty string gives 0 > 0, also true after
                // negation. An id such as "p1" gives false. Nullable values such as
                // ScanIntervalDays are passed through unchanged, unlike on add.
                await _eventBusService.PublishRpc<UpdateWorkflowEvent, UpdateWorkflowRpcResponse>(new UpdateWorkflowEvent
                {
                    WorkflowId = workflow.Id,
                    Workflow = new UpdateWorkflowDto
                    {
                        Name = workflow.Name,
                        ScanPoolId = workflow.ScanPoolId,
                        IsIdentityScanningEnabled = workflow.IsIdentityScanningEnabled,
                        ScanIntervalDays = workflow.ScanIntervalDays,
                        ScanProcessFlow = workflow.ScanProcessFlow,
                        FailOverDisabled = !(workflow.FailOverScanPoolId?.Length > 0),
                        FailOverScanPoolId = workflow.FailOverScanPoolId,
                        Rules = workflow.Rules,
                        UserAgent = workflow.UserAgent
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            foreach (WorkflowVPackDto workflow in addList)
            {
                // Adding fills missing values with defaults: identity scanning false, interval
                // DefaultScanIntervalDays, the default ScanProcessFlow, an empty failover id
                // turned into null, and a new empty FiltersDto. For example, a workflow with
                // ScanIntervalDays null and FailOverScanPoolId "" is added with an interval of 3
                // and no failover pool.
                await _eventBusService.PublishRpc<AddWorkflowEvent, AddWorkflowRpcResponse>(new AddWorkflowEvent
                {
                    Workflow = new AddWorkflowDto
                    {
                        Name = workflow.Name,
                        ScanPoolId = workflow.ScanPoolId,
                        IsIdentityScanningEnabled = workflow.IsIdentityScanningEnabled ?? false,
                        ScanIntervalDays = workflow.ScanIntervalDays ?? DefaultScanIntervalDays,
                        ScanProcessFlow = workflow.ScanProcessFlow ?? default,
                        FailOverScanPoolId = workflow.FailOverScanPoolId?.Length > 0 ? workflow.FailOverScanPoolId : null,
                        Rules = workflow.Rules,
                        UserAgent = workflow.UserAgent,
                        Filters = new FiltersDto()
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            // Deletions go last, so a removed workflow is deleted only after the updates and adds
            // for this import.
            foreach (WorkflowVPackDto workflow in deleteList)
            {
                await _eventBusService.PublishRpc<DeleteWorkflowEvent, DeleteWorkflowRpcResponse>(new DeleteWorkflowEvent
                {
                    WorkflowId = workflow.Id,
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            return updateList.Count > 0 || deleteList.Count > 0 || addList.Count > 0;
        }

        /// <summary>
        /// Compares current NewStorage records with imported StorageVPackDto entries by Id.
        /// StorageInformationEqualityHelper.AreStoragesDifferent decides whether a matching pair
        /// needs an update. Add and update requests carry the same parameter set, and update also
        /// names the StorageId.
        /// </summary>
        private async Task<bool> ImportStorages(IEnumerable<NewStorage> currentStorages, IEnumerable<StorageVPackDto> vpackStorages, UserInfo userInfo, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var updatedStorages = vpackStorages.ToList();
            
            var updateList = updatedStorages
                .Where(updated => currentStorages.Any(current => updated.Id == current.Id && StorageInformationEqualityHelper.AreStoragesDifferent(current, updated)))
                .ToList();
            var addList = updatedStorages
                .Where(updated => currentStorages.All(current => updated.Id != current.Id))
                .ToList();
            var deleteList = currentStorages.Where(current => updatedStorages.All(updated => current.Id != updated.Id)).ToList();

            // Credentials, CredentialsFile and TransferMetadataAndChecksum come from the imported
            // entry. The current record supplies only the Id match and the comparison.
            foreach (StorageVPackDto storage in updateList)
            {
                await _eventBusService.PublishRpc<UpdateVPackStorageEvent, UpdateVPackStorageRpcResponse>(new UpdateVPackStorageEvent
                {
                    StorageParameters = new VPackStorageParameters
                    {
                        Name = storage.Name,
                        StorageVendorType = storage.StorageVendorType,
                        StorageProtocolType = storage.StorageProtocolType,
                        Source = storage.Source,
                        Credentials = storage.Credentials,
                        CredentialsFile = storage.CredentialsFile,
                        GroupId = storage.GroupId,
                        AccountId = storage.AccountId,
                        WorkflowId = storage.WorkflowId,
                        TransferMetadataAndChecksum = storage.TransferMetadataAndChecksum
                    },
                    StorageId = storage.Id,
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            // Added storages are sent without an id; only the parameters and the System user go
            // with them.
            foreach (StorageVPackDto storage in addList)
            {
                await _eventBusService.PublishRpc<AddVPackStorageEvent, AddVPackStorageRpcResponse>(new AddVPackStorageEvent
                {
                    StorageParameters = new VPackStorageParameters
                    {
                        Name = storage.Name,
                        StorageVendorType = storage.StorageVendorType,
                        StorageProtocolType = storage.StorageProtocolType,
                        Source = storage.Source,
                        Credentials = storage.Credentials,
                        CredentialsFile = storage.CredentialsFile,
                        GroupId = storage.GroupId,
                        AccountId = storage.AccountId,
                        WorkflowId = storage.WorkflowId,
                        TransferMetadataAndChecksum = storage.TransferMetadataAndChecksum
                    },
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            // Current storages whose Id is absent from the import are deleted. An empty imported
            // list removes them all, while a null list is stopped earlier in ImportStorageConfigs.
            foreach (NewStorage storage in deleteList)
            {
                await _eventBusService.PublishRpc<DeleteVPackStorageEvent, DeleteVPackStorageRpcResponse>(new DeleteVPackStorageEvent
                {
                    StorageId = storage.Id,
                    UserInfo = userInfo,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            return updateList.Count > 0 || deleteList.Count > 0 || addList.Count > 0;
        }
        /// <summary>
        /// Builds an Add or Update request for one logger. Only Update carries the Id, so Add
        /// always sends null. LoggerType is converted by its numeric value. ConnectionSettings is
        /// mapped by its runtime type: Syslog UDP or Kafka. Any other type throws
        /// InvalidEnumArgumentException with the logger type value while the request loop is
        /// running, after earlier requests have been sent.
        /// </summary>
        private ModifyExternalLoggerRpcEvent CreateExternalLoggerRequest(ExternalLoggerConfigDto externalLogger, ExternalLoggerOperationType operationType)
        {
            return new ModifyExternalLoggerRpcEvent
            {
                OperationType = operationType,
                Config = new ExternalLoggerConfigRpcMessage
                {
                    Id = operationType == ExternalLoggerOperationType.Update
                        ? externalLogger.Id
                        : null,
                    IsEnabled = externalLogger.IsEnabled,
                    LoggerType = (ExternalLoggerType)externalLogger.LoggerType,
                    ConnectionSettings = externalLogger.ConnectionSettings switch
                    {
                        SyslogUdpConnectionSettingsDto syslogUdpDto => new SyslogUdpConnectionSettingsRpcMessage
                        {
                            ServerAddress = syslogUdpDto.ServerAddress,
                            Port = syslogUdpDto.Port,
                            Format = (SyslogOutputFormat)syslogUdpDto.Format,
                            Facility = (jalridex.mdcs.models.SyslogFacility)syslogUdpDto.Facility
                        },
                        KafkaConnectionSettingsDto kafkaDto => new KafkaConnectionSettingsRpcMessage
                        {
                            ServerAddressWithPortList = kafkaDto.ServerAddressWithPortList,
                            Topic = kafkaDto.Topic,
                            Configuration = kafkaDto.Configuration
                        },
                        _ => throw new InvalidEnumArgumentException(nameof(externalLogger.LoggerType), (int)externalLogger.LoggerType, typeof(ExternalLoggerType))
                    }
                },
                TenantId = _eventBusTenantProvider.TenantId
            };
        }

        /// <summary>
        /// Carries only the Id and the enabled flag. Used for loggers whose connection settings did
        /// not change.
        /// </summary>
        private ModifyExternalLoggerRpcEvent CreateExternalLoggerStatusUpdateRequest(ExternalLoggerConfigDto externalLogger)
        {
            return new ModifyExternalLoggerRpcEvent
            {
                OperationType = ExternalLoggerOperationType.UpdateStatus,
                Config = new ExternalLoggerConfigRpcMessage
                {
                    Id = externalLogger.Id,
                    IsEnabled = externalLogger.IsEnabled
                },
                TenantId = _eventBusTenantProvider.TenantId
            };
        }

        /// <summary>
        /// A delete needs only the logger Id inside the config message.
        /// </summary>
        private ModifyExternalLoggerRpcEvent CreateExternalLoggerDeleteRequest(string id)
        {
            return new ModifyExternalLoggerRpcEvent
            {
                OperationType = ExternalLoggerOperationType.Delete,
                Config = new ExternalLoggerConfigRpcMessage
                {
                    Id = id
                },
                TenantId = _eventBusTenantProvider.TenantId
            };
        }

        /// <summary>
        /// Copies the SMTP fields from the complete reply into the DTO that is both returned by
        /// GetConfig and compared by ImportSmtp through NeedsUpdate.
        /// </summary>
        private static SmtpVPackDto GetSmtpDto(SmtpConfigCompleteDto smtpResponse) => new()
        {
            Host = smtpResponse.Host,
            Port = smtpResponse.Port,
            BaseUrl = smtpResponse.BaseUrl,
            SenderAddress = smtpResponse.SenderAddress,
            SenderName = smtpResponse.SenderName,
            Domain = smtpResponse.Domain,
            Username = smtpResponse.Username,
            SecureSocketOption = smtpResponse.SecureSocketOption,
            IgnoreCertWarnings = smtpResponse.IgnoreCertWarnings,
            IsSmtpEnabled = smtpResponse.IsSmtpEnabled
        };

        /// <summary>
        /// Tolerates missing parts of the reply: each absent nested section yields false flags,
        /// default enum values, an empty destination address and null headers. For example, a reply
        /// without WebhookNotificationsConfig gives DestinationAddress "" and both webhook flags
        /// false. The result always has every nested object, which ImportNotifications relies on
        /// when it dereferences them.
        /// </summary>
        private static NotificationsConfigDto GetNotificationsDto(NotificationsConfigCompleteDto notificationsResponse) => new()
        {
            EmailNotificationsConfig = new EmailNotificationsConfigDto
            {
                GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfigDto
                {
                    IsEnabled = notificationsResponse.EmailNotificationsConfig?.GeneratedReportNotificationsConfig?.IsEnabled ?? false,
                    RecipientsType = notificationsResponse.EmailNotificationsConfig?.GeneratedReportNotificationsConfig?.RecipientsType ?? default
                },
                UserRequestNotificationsConfig = new UserRequestNotificationsConfigDto
                {
                    IsEnabled = notificationsResponse.EmailNotificationsConfig?.UserRequestNotificationsConfig?.IsEnabled ?? false
                },
                BlockedFileNotificationsConfig = new BlockedFileNotificationsConfigDto
                {
                    IsEnabled = notificationsResponse.EmailNotificationsConfig?.BlockedFileNotificationsConfig?.IsEnabled ?? false,
                    RecipientsType = notificationsResponse.EmailNotificationsConfig?.BlockedFileNotificationsConfig?.RecipientsType ?? default
                }
            },
            WebhookNotificationsConfig = new WebhookNotificationsConfigDto
            {
                ScanCompletedNotificationsConfig = new ScanCompletedNotificationsConfigDto
                {
                    IsEnabled = notificationsResponse.WebhookNotificationsConfig?.ScanCompletedNotificationsConfig?.IsEnabled ?? false
                },
                FileScannedNotificationConfig = new FileScannedNotificationConfigDto
                {
                    IsEnabled = notificationsResponse.WebhookNotificationsConfig?.FileScannedNotificationConfig?.IsEnabled ?? false,
                    NotificationScope = notificationsResponse.WebhookNotificationsConfig?.FileScannedNotificationConfig?.NotificationScope ?? default
                },
                DestinationAddress = notificationsResponse.WebhookNotificationsConfig?.DestinationAddress ?? string.Empty,
                Headers = notificationsResponse.WebhookNotificationsConfig?.Headers,
                RequestType = notificationsResponse.WebhookNotificationsConfig?.RequestType ?? default(RequestType)
            }
        };

        /// <summary>
        /// Copies the license fields. LicenseValidation becomes a DTO carrying only
        /// ValidationResult when the response has one, and null otherwise.
        /// </summary>
        private static LicenseDto GetLicenseDto(GetLicenseQueryResponse licenseResponse) => new()
        {
            ActivationKey = licenseResponse.ActivationKey,
            ProductId = licenseResponse.ProductId,
            ProductName = licenseResponse.ProductName,
            Expiration = licenseResponse.Expiration,
            DeploymentId = licenseResponse.DeploymentId,
            LicenseContent = licenseResponse.LicenseContent,
            LicenseValidation = licenseResponse.LicenseValidation != null
                ? new LicenseValidationDto
                {
                    ValidationResult = licenseResponse.LicenseValidation.ValidationResult
                }
                : null
        };

        /// <summary>
        /// Copies the repository record into the DTO. Both nested retention configurations are read
        /// directly, so the record must carry both.
        /// </summary>
        private static RetentionConfigDto GetRetentionDto(RetentionConfig retentionResponse)
        {
            return new RetentionConfigDto
            {
                RetentionAuditDays = retentionResponse.RetentionAuditDays,
                ReportRetentionConfiguration = new ReportRetentionDto
                {
                    IsEnabled = retentionResponse.ReportRetentionConfiguration.IsEnabled,
                    RetentionDays = retentionResponse.ReportRetentionConfiguration.RetentionDays
                },
                RtpHistoryRetentionConfiguration = new ReportRetentionDto
                {
                    IsEnabled = retentionResponse.RtpHistoryRetentionConfiguration.IsEnabled,
                    RetentionDays = retentionResponse.RtpHistoryRetentionConfiguration.RetentionDays
                }
            };
        }

        /// <summary>
        /// Deferred projection from RPC entries to DTOs. Logger type, syslog facility and format
        /// are converted by numeric value. Settings of any type other than Syslog UDP or Kafka
        /// throw ArgumentOutOfRangeException, but only when the sequence is enumerated.
        /// </summary>
        private static IEnumerable<ExternalLoggerConfigDto> GetExternalLoggersDto(RetrieveExternalLoggersRpcResponse externalLoggersResponse)
        {
            return externalLoggersResponse.Entries
                .Select(externalLogger => new ExternalLoggerConfigDto
                {
                    Id = externalLogger.Id,
                    IsEnabled = externalLogger.IsEnabled,
                    LoggerType = (ExternalLoggerTypeDto)externalLogger.LoggerType,
                    ConnectionSettings = externalLogger.ConnectionSettings switch
                    {
                        SyslogUdpConnectionSettingsRpcMessage syslogUdp => new SyslogUdpConnectionSettingsDto
                        {
                            ServerAddress = syslogUdp.ServerAddress,
                            Port = syslogUdp.Port,
                            Facility = (SyslogFacilityDto)syslogUdp.Facility,
                            Format = (SyslogOutputFormatDto)syslogUdp.Format
                        },
                        KafkaConnectionSettingsRpcMessage kafka => new KafkaConnectionSettingsDto
                        {
                            ServerAddressWithPortList = kafka.ServerAddressWithPortList,
                            Topic = kafka.Topic,
                            Configuration = kafka.Configuration
                        },
                        _ => throw new ArgumentOutOfRangeException(nameof(externalLogger), $"External logger type: {externalLogger.LoggerType} not supported")
                    }
                });
        }
    }
}
