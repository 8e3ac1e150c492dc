/*
 * Manages stored external logger configurations and serves the enabled ones for each logger type
 * through a cache scoped by tenant. Add and Update first test the connection. They then reject a
 * configuration that matches another stored one, or one that would push its type past the limit,
 * before writing to the repository. UpdateStatus and Delete first load the stored record and
 * return a failure response if it is absent. Each successful write removes the cache entry for the
 * affected type, so the next GetExternalLoggerConfigurations call rebuilds that entry from the
 * repository. Exceptions raised inside the public methods' try blocks are rethrown wrapped in
 * LogOperationException.
 */
using System.ComponentModel;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
namespace jalridex.mdcs.logging.service;

internal sealed class ExternalLoggerManagerService : IExternalLoggerManagerService
{
    private readonly IExternalLoggerConnectionTesterFactory _externalLoggerConnectionTesterFactory;
    private readonly ICacheHashService _cacheHashService;
    private readonly IExternalLoggerRepository _externalLoggerRepository;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    /// <summary>
    /// The limit is counted per logger type over the other stored configurations. The check rejects
    /// as soon as that count reaches 5, so these checks let a type hold at most 5 entries.
    /// </summary>
    private const int MaxNumberOfExternalLoggersOfTheSameType = 5;

    /// <summary>
    /// The cache factory is used only here, to create the single hash service shared by
    /// GetExternalLoggerConfigurations and InvalidateCache.
    /// </summary>
    public ExternalLoggerManagerService(IExternalLoggerRepository externalLoggerRepository, IExternalLoggerConnectionTesterFactory externalLoggerConnectionTesterFactory, ICacheServiceFactory cacheServiceFactory, IEventBusTenantProvider eventBusTenantProvider)
    {
        _externalLoggerConnectionTesterFactory = externalLoggerConnectionTesterFactory ?? throw new ArgumentNullException(nameof(externalLoggerConnectionTesterFactory));
        _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory))).CreateHashService();
        _externalLoggerRepository = externalLoggerRepository ?? throw new ArgumentNullException(nameof(externalLoggerRepository));
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<ModifyExternalLoggerRpcResponse> Add(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before the try block, so an already-cancelled token surfaces as
        // OperationCanceledException rather than LogOperationException.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The connection test runs before any repository read, so a configuration that fails
            // its test is rejected without loading the stored list.
            var isConnectionSuccessful = await TestConnection(externalLoggerConfig, cancellationToken);
            if (!isConnectionSuccessful)
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedToTestConfiguration, UiLocalizationKey.FailedToTestExternalLoggerConfiguration, UiLocalizationMessage.FailedToTestExternalLoggerConfiguration, externalLoggerConfig);
            }

            // The stored list is materialised once, so the duplicate check and the per-type count
            // both enumerate the same snapshot.
            var existingExternalLoggerConfigs = (await _externalLoggerRepository.GetAll(cancellationToken)).ToList();
            if (IsSameConfigurationAlreadyAdded(existingExternalLoggerConfigs, externalLoggerConfig))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedSameConfiguration, UiLocalizationKey.FailedToAddSameConfigurationExists, UiLocalizationMessage.FailedToAddSameConfigurationExists, externalLoggerConfig);
            }

            // Counts stored configurations of the same type, leaving out any with the caller's Id.
            // With 5 other UdpSyslog entries stored the count is 5, which meets the limit and
            // fails; with 4 it passes.
            if (IsMaxNumberOfExternalLoggersOfTheSameTypeExceed(
                    existingExternalLoggerConfigs.Where(t => t.LoggerType == externalLoggerConfig.LoggerType)
                        .ToList()
                        .Where(e => !string.Equals(e.Id, externalLoggerConfig.Id, StringComparison.Ordinal))))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedNumberOfIntegrationsExceeded, UiLocalizationKey.FailedToUpdateExternalLoggerNumberExceeded, UiLocalizationMessage.FailedToUpdateExternalLoggerNumberExceeded, externalLoggerConfig);
            }

            // A false result from the repository is reported as a plain Failed result rather than
            // an exception.
            if (!await _externalLoggerRepository.Add(externalLoggerConfig, cancellationToken))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.Failed, UiLocalizationKey.FailedToAddExternalLogger, UiLocalizationMessage.FailedToAddExternalLogger, externalLoggerConfig);
            }

            // The cached enabled list for this type is removed only after the write succeeds, so
            // readers reload it from the repository.
            await InvalidateCache(externalLoggerConfig.LoggerType, cancellationToken);
            return GetSuccessResponse(UiLocalizationKey.SuccessfullyAddedExternalLogger, UiLocalizationMessage.SuccessfullyAddedExternalLogger, externalLoggerConfig);
        }
        catch (Exception ex)
        {
            // Each exception from the steps above, including cancellation raised by awaited calls,
            // is rethrown as LogOperationException carrying the original message and inner
            // exception.
            throw new LogOperationException(ex.Message, ex);
        }
    }

    public async Task<ModifyExternalLoggerRpcResponse> Update(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Unlike Add, an unknown Id ends the update with FailedNotFound before any connection
            // test runs.
            var existingExternalLogger = await _externalLoggerRepository.GetById(externalLoggerConfig.Id, cancellationToken);
            if (existingExternalLogger is null)
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedNotFound, UiLocalizationKey.FailedToUpdateExternalLoggerNotFound, UiLocalizationMessage.FailedToUpdateExternalLoggerNotFound, externalLoggerConfig);
            }

            var isConnectionSuccessful = await TestConnection(externalLoggerConfig, cancellationToken);
            if (!isConnectionSuccessful)
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedToTestConfiguration, UiLocalizationKey.FailedToTestExternalLoggerConfiguration, UiLocalizationMessage.FailedToTestExternalLoggerConfiguration, externalLoggerConfig);
            }

            var existingExternalLoggerConfigs = (await _externalLoggerRepository.GetAll(cancellationToken)).ToList();
            // The duplicate check skips entries with the same Id, so saving a record with
            // unchanged settings is not treated as a clash with itself.
            if (IsSameConfigurationAlreadyAdded(existingExternalLoggerConfigs, externalLoggerConfig))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedSameConfiguration, UiLocalizationKey.FailedToUpdateSameConfigurationExists, UiLocalizationMessage.FailedToUpdateSameConfigurationExists, externalLoggerConfig);
            }

            // Leaving out the record's own Id means updating one of 5 stored entries of this type
            // counts 4 others and passes. Changing the type to one that already holds 5 entries
            // counts all 5 and fails.
            if (IsMaxNumberOfExternalLoggersOfTheSameTypeExceed(
                    existingExternalLoggerConfigs.Where(t => t.LoggerType == externalLoggerConfig.LoggerType)
                        .ToList()
                        .Where(e => !string.Equals(e.Id, externalLoggerConfig.Id, StringComparison.Ordinal))))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedNumberOfIntegrationsExceeded, UiLocalizationKey.FailedToUpdateExternalLoggerNumberExceeded, UiLocalizationMessage.FailedToUpdateExternalLoggerNumberExceeded, externalLoggerConfig);
            }

            if (!await _externalLoggerRepository.Update(externalLoggerConfig, cancellationToken))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.Failed, UiLocalizationKey.FailedToUpdateExternalLogger, UiLocalizationMessage.FailedToUpdateExternalLogger, externalLoggerConfig);
            }

            await InvalidateCache(externalLoggerConfig.LoggerType, cancellationToken);
            return GetSuccessResponse(UiLocalizationKey.SuccessfullyUpdatedExternalLogger, UiLocalizationMessage.SuccessfullyUpdatedExternalLogger, externalLoggerConfig);
        }
        catch (Exception ex)
        {
            throw new LogOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    /// Changes only the enabled flag of a stored record. Only the Id and IsEnabled are read from
    /// the caller's configuration.
    /// </summary>
    public async Task<ModifyExternalLoggerRpcResponse> UpdateStatus(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var existingExternalLogger = await _externalLoggerRepository.GetById(externalLoggerConfig.Id, cancellationToken);
            if (existingExternalLogger is null)
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedNotFound, UiLocalizationKey.FailedToUpdateExternalLoggerNotFound, UiLocalizationMessage.FailedToUpdateExternalLoggerNotFound, externalLoggerConfig);
            }

            // A request for the state the record already has is reported as
            // FailedAlreadyEnabledDisabled. The key and message are chosen from the stored flag: a
            // stored true gives the already-enabled pair, a stored false the already-disabled
            // pair.
            if (existingExternalLogger.IsEnabled == externalLoggerConfig.IsEnabled)
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedAlreadyEnabledDisabled,
                    existingExternalLogger.IsEnabled ? UiLocalizationKey.FailedToUpdateExternalLoggerAlreadyEnabled : UiLocalizationKey.FailedToUpdateExternalLoggerAlreadyDisabled,
                    existingExternalLogger.IsEnabled ? UiLocalizationMessage.FailedToUpdateExternalLoggerAlreadyEnabled : UiLocalizationMessage.FailedToUpdateExternalLoggerAlreadyDisabled, existingExternalLogger);
            }

            // Only the Id and the flag are written, so no connection test runs and other settings
            // in the caller's object are not saved.
            if (!await _externalLoggerRepository.UpdateStatus(externalLoggerConfig.Id, externalLoggerConfig.IsEnabled, cancellationToken))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.Failed, UiLocalizationKey.FailedToUpdateExternalLogger, UiLocalizationMessage.FailedToUpdateExternalLogger, existingExternalLogger);
            }

            // Invalidates by the stored record's type, because the caller's object contributes
            // only its Id and IsEnabled here.
            await InvalidateCache(existingExternalLogger.LoggerType, cancellationToken);
            // The loaded record is updated in memory after the write, so the success response
            // shows the new flag alongside the stored settings.
            existingExternalLogger.IsEnabled = externalLoggerConfig.IsEnabled;
            return GetSuccessResponse(UiLocalizationKey.SuccessfullyUpdatedExternalLogger, UiLocalizationMessage.SuccessfullyUpdatedExternalLogger, existingExternalLogger);
        }
        catch (Exception ex)
        {
            throw new LogOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    /// Only the Id of the passed configuration is used. The loaded record supplies the type for
    /// cache invalidation and the Config in the response.
    /// </summary>
    public async Task<ModifyExternalLoggerRpcResponse> Delete(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var existingConfiguration = await _externalLoggerRepository.GetById(externalLoggerConfig.Id, cancellationToken);
            if (existingConfiguration is null)
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.FailedNotFound, UiLocalizationKey.FailedToDeleteExternalLoggerNotFound, UiLocalizationMessage.FailedToDeleteExternalLoggerNotFound, externalLoggerConfig);
            }

            if (!await _externalLoggerRepository.Delete(externalLoggerConfig.Id, cancellationToken))
            {
                return GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType.Failed, UiLocalizationKey.FailedToDeleteExternalLogger, UiLocalizationMessage.FailedToDeleteExternalLogger, existingConfiguration);
            }

            await InvalidateCache(existingConfiguration.LoggerType, cancellationToken);
            return GetSuccessResponse(UiLocalizationKey.SuccessfullyDeletedExternalLogger, UiLocalizationMessage.SuccessfullyDeletedExternalLogger, existingConfiguration);
        }
        catch (Exception ex)
        {
            throw new LogOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    /// Returns every stored configuration, enabled or not, straight from the repository without
    /// going through the cache.
    /// </summary>
    public async Task<IEnumerable<ExternalLogger>> GetAll(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            return await _externalLoggerRepository.GetAll(cancellationToken);
        }
        catch (Exception ex)
        {
            throw new LogOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    /// Collects the enabled configurations of every logger type, reading one cache entry per tenant
    /// and type, and concatenates them in enum order.
    /// </summary>
    public async Task<IEnumerable<ExternalLogger>> GetExternalLoggerConfigurations(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var externalLoggerConfigs = Enumerable.Empty<ExternalLogger>();

            // The tenant Id is read once, so every key built in this call uses it. This matches
            // the key format that InvalidateCache removes; for example, tenant t1 and UdpSyslog
            // give MDSS-Cache-External-Loggers.t1_UdpSyslog.
            string tenantId = _eventBusTenantProvider.TenantId;

            // Enum.GetValues walks every declared value. A value added to ExternalLoggerType
            // without a case below hits the discard arm and throws InvalidEnumArgumentException,
            // which the catch wraps.
            foreach (ExternalLoggerType type in Enum.GetValues<ExternalLoggerType>())
            {
                // Each arm returns the cached list or, on a miss, runs the repository loader for
                // that type. The 20-day sliding expiration keeps an entry alive for as long as it
                // keeps being read within that window.
                IEnumerable<ExternalLogger> allExternalLoggerConfig = type switch
                {
                    ExternalLoggerType.UdpSyslog =>
                        await _cacheHashService.GetFromCacheOrComputeValue(
                            key: $"MDSS-Cache-External-Loggers.{tenantId}_{type}",
                            cacheOptions: new CacheOptions
                            {
                                ExpirationType = ExpirationType.Sliding,
                                ExpirationTimeSpan = TimeSpan.FromDays(20)
                            },
                            objectSettingFunction: GetEnabledSyslogConfigurationsFromDb(type),
                            cancellationToken
                        ),
                    ExternalLoggerType.TcpSyslog or ExternalLoggerType.TcpSyslogWithTls =>
                        await _cacheHashService.GetFromCacheOrComputeValue(
                            key: $"MDSS-Cache-External-Loggers.{tenantId}_{type}",
                            cacheOptions: new CacheOptions
                            {
                                ExpirationType = ExpirationType.Sliding,
                                ExpirationTimeSpan = TimeSpan.FromDays(20)
                            },
                            objectSettingFunction: GetEnabledSyslogConfigurationsFromDb(type),
                            cancellationToken
                        ),
                    ExternalLoggerType.Kafka =>
                        await _cacheHashService.GetFromCacheOrComputeValue(
                            key: $"MDSS-Cache-External-Loggers.{tenantId}_{type}",
                            cacheOptions: new CacheOptions
                            {
                                ExpirationType = ExpirationType.Sliding,
                                ExpirationTimeSpan = TimeSpan.FromDays(20)
                            },
                            objectSettingFunction: GetEnabledSyslogConfigurationsFromDb(type),
                            cancellationToken
                        ),
                    _ => throw new InvalidEnumArgumentException("loggerType")
                };
                // Concat is deferred, so the combined sequence is only walked when the caller
                // enumerates it.
                externalLoggerConfigs = externalLoggerConfigs.Concat(allExternalLoggerConfig);
            }

            return externalLoggerConfigs;
        }
        catch (Exception ex)
        {
            throw new LogOperationException(ex.Message, ex);
        }
    }

    /// <summary>
    /// A match means the comparer for this logger type judges the two configurations equal while
    /// their Ids differ, so a record never clashes with itself.
    /// </summary>
    private static bool IsSameConfigurationAlreadyAdded(IEnumerable<ExternalLogger> existingExternalLoggerConfigs, ExternalLogger? externalLoggerConfig)
    {
        return existingExternalLoggerConfigs.Any(e => new ExternalLoggerConfigComparer(externalLoggerConfig.LoggerType).Equals(e, externalLoggerConfig) && !string.Equals(e.Id, externalLoggerConfig.Id));
    }

    /// <summary>
    /// Counts the given sequence and returns true once it reaches the limit, not only when it goes
    /// past it.
    /// </summary>
    private static bool IsMaxNumberOfExternalLoggersOfTheSameTypeExceed(IEnumerable<ExternalLogger> existingExternalLoggerConfigs)
    {
        return existingExternalLoggerConfigs.Count() >= MaxNumberOfExternalLoggersOfTheSameType;
    }

    /// <summary>
    /// A tester is created for the given configuration and disposed when the test returns or
    /// throws. Its boolean result decides whether Add and Update proceed.
    /// </summary>
    private async Task<bool> TestConnection(ExternalLogger externalLoggerConfig, CancellationToken cancellationToken)
    {
        var connectionTester = _externalLoggerConnectionTesterFactory.CreateConnectionTester(externalLoggerConfig);

        using (connectionTester)
        {
            return await connectionTester.TestConnection(externalLoggerConfig.ConnectionSettings, cancellationToken);
        }
    }

    /// <summary>
    /// Removes the key that GetExternalLoggerConfigurations fills for the same tenant and type, so
    /// the next read recomputes it.
    /// </summary>
    private async Task InvalidateCache(ExternalLoggerType type, CancellationToken cancellationToken)
    {
        string tenantId = _eventBusTenantProvider.TenantId;
        await _cacheHashService.RemoveCacheItem($"MDSS-Cache-External-Loggers.{tenantId}_{type}", cancellationToken);
    }

    /// <summary>
    /// Returns a loader rather than data, so the repository is queried only on a cache miss. The
    /// loader fetches all records of the type and keeps those with IsEnabled set.
    /// </summary>
    private Func<CancellationToken, Task<IEnumerable<ExternalLogger>>> GetEnabledSyslogConfigurationsFromDb(ExternalLoggerType loggerType)
    {
        return async cancellationToken => (await _externalLoggerRepository.GetAllByType(loggerType, cancellationToken)).Where(s => s.IsEnabled);
    }

    /// <summary>
    /// A failure response carries the result type, the localization key and message, and the
    /// configuration converted to its RPC form.
    /// </summary>
    private static ModifyExternalLoggerRpcResponse GetFailedResponse(ModifyExternalLoggerRpcResponse.ResultType resultType, string key, string message, ExternalLogger externalLoggerConfig)
    {
        return new ModifyExternalLoggerRpcResponse()
        {
            Result = resultType,
            ResponseKey = key,
            Config = ExternalLoggerConfigConverter.ConvertToRpcMessage(externalLoggerConfig),
            ResponseMessage = message
        };
    }

    /// <summary>
    /// Has the same shape as the failure response, with Result fixed to Success.
    /// </summary>
    private static ModifyExternalLoggerRpcResponse GetSuccessResponse(string key, string message, ExternalLogger externalLoggerConfig)
    {
        return new ModifyExternalLoggerRpcResponse()
        {
            Result = ModifyExternalLoggerRpcResponse.ResultType.Success,
            Config = ExternalLoggerConfigConverter.ConvertToRpcMessage(externalLoggerConfig),
            ResponseKey = key,
            ResponseMessage = message
        };
    }
}
