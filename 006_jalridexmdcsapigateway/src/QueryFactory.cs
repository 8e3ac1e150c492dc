/*
 * Factory for read-side queries. The constructor takes eighteen providers, helper factories and
 * handlers, and rejects any null one. Each method builds a new query from the subset it needs plus
 * the caller's arguments, such as storage, file, scan or user ids. Nothing is cached, so every
 * call returns a fresh instance. A few methods compose other objects: the settings export asks the
 * version factory for a build-version query, password validation builds a helper, and the
 * checklist info query wraps a checklist query from this same factory.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway;

internal sealed class QueryFactory : IQueryFactory
{
    private readonly IFileProvider _fileProvider;
    private readonly ICdrFileMappingsProvider _cdrFileMappingsProvider;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly IUserProvider _userProvider;
    private readonly ISmtpProvider _smtpProvider;
    private readonly IOnboardingProvider _onboardingProvider;
    private readonly ILicenseClient _licenseClient;
    private readonly IRetentionProvider _retentionProvider;
    private readonly ILoginDelayHandler _loginDelayHandler;
    private readonly IEmailNotificationsProvider _emailNotificationsProvider;
    private readonly IStorageUsersRetrieverFactory _storageUsersRetrieverFactory;
    private readonly IStorageLocationsRetrieverFactory _storageLocationsRetrieverFactory;
    private readonly IVersionQueryFactory _versionQueryFactory;
    private readonly ISecurityChecklistProvider _securityChecklistProvider;
    private readonly ICorePoolProvider _corePoolProvider;
    private readonly IReportManager _reportManager;
    public QueryFactory(
        IFileProvider fileProvider,
        ICdrFileMappingsProvider cdrFileMappingsProvider,
        IMetaDefenderCoreProvider metaDefenderCoreProvider,
        IScanProvider scanProvider,
        IStorageProvider storageProvider,
        IUserProvider userProvider,
        ISmtpProvider smtpProvider,
        IOnboardingProvider onboardingProvider,
        ILicenseClient licenseClient,
        IRetentionProvider retentionProvider,
        ILoginDelayHandler loginDelayHandler,
        IStorageUsersRetrieverFactory storageUsersRetrieverFactory,
        IStorageLocationsRetrieverFactory storageLocationsRetrieverFactory,
        IEmailNotificationsProvider emailNotificationsProvider,
        IVersionQueryFactory versionQueryFactory,
        ISecurityChecklistProvider securityChecklistProvider,
        ICorePoolProvider corePoolProvider,
        IReportManager reportManager)
    {
        // Every dependency is checked eagerly, so a missing registration fails when the factory is
        // built, not when a rarely used query first runs.
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _cdrFileMappingsProvider = cdrFileMappingsProvider ?? throw new ArgumentNullException(nameof(cdrFileMappingsProvider));
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        _smtpProvider = smtpProvider ?? throw new ArgumentNullException(nameof(smtpProvider));
        _onboardingProvider = onboardingProvider ?? throw new ArgumentNullException(nameof(onboardingProvider));
        _licenseClient = licenseClient ?? throw new ArgumentNullException(nameof(licenseClient));
        _retentionProvider = retentionProvider ?? throw new ArgumentNullException(nameof(retentionProvider));
        _loginDelayHandler = loginDelayHandler ?? throw new ArgumentNullException(nameof(loginDelayHandler));
        _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
        _storageUsersRetrieverFactory = storageUsersRetrieverFactory ?? throw new ArgumentNullException(nameof(storageUsersRetrieverFactory));
        _storageLocationsRetrieverFactory = storageLocationsRetrieverFactory ?? throw new ArgumentNullException(nameof(storageLocationsRetrieverFactory));
        _versionQueryFactory = versionQueryFactory ?? throw new ArgumentNullException(nameof(versionQueryFactory));
        _securityChecklistProvider = securityChecklistProvider ?? throw new ArgumentNullException(nameof(securityChecklistProvider));
        _corePoolProvider = corePoolProvider ?? throw new ArgumentNullException(nameof(corePoolProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    /// <summary>
    /// Returns a separate factory for user queries that holds only the user provider.
    /// </summary>
    public IUserQueryFactory GetUserQueryFactory()
    {
        return new UserQueryFactory(_userProvider);
    }

    public IGetFileDtoQuery GetFileDtoQuery(string fileId)
    {
        // The single-file query combines the storage, scan and file providers with the CDR file
        // mappings provider. It is the only query here that uses that provider.
        return new GetFileDtoQuery(_storageProvider, _scanProvider, _fileProvider, _cdrFileMappingsProvider, fileId);
    }

    /// <summary>
    /// Unlike GetFileDtoQuery, the enumeration query does not receive the CDR file mappings
    /// provider.
    /// </summary>
    public IEnumerateFilesDtoQuery EnumerateFilesDtoQuery(EnumerateFilesParameters enumerateFilesParameters)
    {
        return new EnumerateFilesDtoQuery(_storageProvider, _scanProvider, _fileProvider, enumerateFilesParameters);
    }

    public IEnumerateMetaDefenderCoreServersDtoQuery EnumerateMetaDefenderCoreServersDtoQuery(string corePoolId)
    {
        // Both MetaDefender Core queries share one provider. The server listing is scoped by a
        // core pool id, and the single lookup by a server id.
        return new EnumerateMetaDefenderCoreServersDtoQuery(_metaDefenderCoreProvider, corePoolId);
    }

    public IGetMetaDefenderCoreServerDtoQuery GetMetaDefenderCoreServerDtoQuery(string metaDefenderCoreId)
    {
        return new GetMetaDefenderCoreServerDtoQuery(_metaDefenderCoreProvider, metaDefenderCoreId);
    }

    public IGetActiveScanByIdDtoQuery GetActiveScanByIdDtoQuery(string scanId, string activeFileId)
    {
        // The active scan lookup needs both the scan id and the active file id. Besides the file,
        // scan and storage providers, it also receives the report manager.
        return new GetActiveScanByIdDtoQuery(_reportManager, _fileProvider, _scanProvider, _storageProvider, scanId, activeFileId);
    }

    public IGetRealTimeProtectionDtoQuery GetRealTimeProtectionDtoQuery(string storageId)
    {
        // The storage id comes first here, unlike most constructors in this factory;
        // GetLastCompletedScanQuery below uses the same order.
        return new GetRealTimeProtectionDtoQuery(storageId, _scanProvider, _storageProvider, _reportManager);
    }

    public IEnumerateStoragesDtoQuery EnumerateStoragesDtoQuery()
    {
        // The storage listing and the single-storage lookup both pair the storage provider with
        // the core pool provider.
        return new EnumerateStoragesDtoQuery(_storageProvider, _corePoolProvider);
    }

    public IGetStorageDtoQuery GetStorageDtoQuery(string storageId)
    {
        return new GetStorageDtoQuery(_storageProvider, _corePoolProvider, storageId);
    }

    public IExportSettingsQuery ExportSettingsQuery(ExportSettingsParameters exportSettingsParameters)
    {
        // Each call asks the version factory for a new build-version query and passes it in. It
        // goes with the storage, Core, core pool, SMTP, email notification and license client
        // sources, the widest set given to any query here.
        return new ExportSettingsQuery(_storageProvider, _metaDefenderCoreProvider, _corePoolProvider, _smtpProvider, _emailNotificationsProvider, _licenseClient, _versionQueryFactory.GetBuildVersionDtoQuery(), exportSettingsParameters);
    }

    public ICountFinishedScansDtoQuery CountFinishedScansDtoQuery(string storageId)
    {
        // Counts finished scans using only the scan provider, scoped to one storage id.
        return new CountFinishedScansDtoQuery(_scanProvider, storageId);
    }

    public IGetOnboardingDtoQuery GetOnboardingDtoQuery()
    {
        // Onboarding state is drawn from the storage, user, Core and onboarding providers.
        return new GetOnboardingDtoQuery(_storageProvider, _userProvider, _metaDefenderCoreProvider, _onboardingProvider);
    }

    public IGetSmtpConfigDtoQuery GetSmtpConfigDtoQuery()
    {
        return new GetSmtpConfigDtoQuery(_smtpProvider);
    }

    public IGetEmailNotificationsConfigDtoQuery GetEmailNotificationsConfigDtoQuery()
    {
        return new GetEmailNotificationsDtoQuery(_emailNotificationsProvider);
    }

    public IEnumerateStorageUsersQuery EnumerateStorageUsersQuery(string storageId, string filter)
    {
        // Users and locations are resolved through per-vendor retriever factories that choose a
        // retriever from the storage's vendor type. storageId selects the storage, and filter is
        // passed on.
        return new EnumerateStorageUsersQuery(_storageUsersRetrieverFactory, _storageProvider, storageId, filter);
    }

    public IEnumerateStorageLocationsQuery EnumerateStorageLocationsQuery(string storageId, string filter)
    {
        return new EnumerateStorageLocationsQuery(_storageLocationsRetrieverFactory, _storageProvider, storageId, filter);
    }

    public IGetLicenseValidationQuery GetLicenseValidationQuery()
    {
        // Each call returns a new query over the license client. This is the query type that
        // ProcessFileCommandFactory and ScanCommandFactory receive for their license checks.
        return new GetLicenseValidationQuery(_licenseClient);
    }

    public IGetRetentionConfigDtoQuery GetRetentionConfigDtoQuery()
    {
        return new GetRetentionConfigDtoQuery(_retentionProvider);
    }

    public IEnumerateActiveUsersDtoQuery EnumerateActiveUsersDtoQuery(int startIndex, int count, string searchTerm)
    {
        // startIndex, count and searchTerm are passed on without any range or null check here.
        return new EnumerateActiveUsersDtoQuery(_userProvider, startIndex, count, searchTerm);
    }

    public IEnumerateUserRequestsDtoQuery EnumerateUserRequestsDtoQuery()
    {
        return new EnumerateUserRequestsDtoQuery(_userProvider);
    }

    public IValidatePasswordQuery ValidatePasswordQuery(AuthenticateUserParameters authenticateUserParameters)
    {
        // The login delay handler is passed twice: into a fresh ValidateUserHelper built with the
        // user provider, and directly into the query. Both therefore use the one handler instance
        // this factory holds.
        return new ValidatePasswordQuery(_userProvider, authenticateUserParameters, new ValidateUserHelper(_userProvider, _loginDelayHandler), _loginDelayHandler);
    }

    public IGetLastCompletedScanQuery GetLastCompletedScanQuery(string storageId)
    {
        return new GetLastCompletedScanQuery(storageId, _scanProvider, _reportManager);
    }

    public IRetrieveUserNameFromStorageQuery RetrieveUserNameFromStorageQuery(string storageId, string userId)
    {
        // The name lookups reuse the same retriever factories as the enumeration queries,
        // resolving one user or location id within the given storage.
        return new RetrieveUserNameFromStorageQuery(_storageProvider, _storageUsersRetrieverFactory, storageId, userId);
    }

    public IRetrieveLocationNameFromStorageQuery RetrieveLocationNameFromStorageQuery(string storageId, string locationId)
    {
        return new RetrieveLocationNameFromStorageQuery(_storageProvider, _storageLocationsRetrieverFactory, storageId, locationId);
    }

    public IGetSecurityChecklistQuery GetSecurityChecklistQuery(string storageId)
    {
        // Reads the checklist for one storage through the security checklist provider.
        return new GetSecurityChecklistQuery(_securityChecklistProvider, storageId);
    }

    public IGetSecurityChecklistInfoQuery GetSecurityChecklistInfoQuery(string storageId)
    {
        // Calls GetSecurityChecklistQuery on this factory instead of constructing the query
        // directly. The info query therefore wraps an instance built exactly as a direct checklist
        // request would be.
        return new GetSecurityChecklistInfoQuery(GetSecurityChecklistQuery(storageId));
    }
}
