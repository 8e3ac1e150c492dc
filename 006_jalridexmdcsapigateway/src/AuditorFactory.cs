/*
 * Builds auditor objects that each pair one log service with, in most cases, the user performing
 * the action. The constructor takes nineteen dependencies, rejects any null one and keeps the rest
 * for the factory's lifetime. CreateAuthenticationAuditor and CreateRegisterAuditor return at once
 * and get no user. Every other Create method first awaits
 * _auditorHelper.GetCurrentUser(currentUserId), then passes that user and the matching log service
 * to a new auditor. Each call returns a fresh instance, so an auditor's user is fixed when it is
 * created, and a later user needs a new Create call.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Keeps no per-user state of its own: the user is resolved inside each Create call and stored only
/// in the auditor that call returns.
/// </summary>
public sealed class AuditorFactory : IAuditorFactory
{
    private readonly IAuthenticationLogService _authenticationLogService;
    private readonly IImportExportLogService _importExportLogService;
    private readonly ILicenseLogService _licenseLogService;
    /// <summary>
    /// The name says Core but the field is filled from the metaDefenderLogService parameter; only
    /// MetaDefenderCoreAuditor receives it.
    /// </summary>
    private readonly IMetaDefenderLogService _metaDefenderCoreLogService;
    private readonly ICorePoolLogService _corePoolLogService;
    private readonly IStorageLogService _storageLogService;
    private readonly IUserLogService _userLogService;
    private readonly IReportLogService _reportLogService;
    private readonly INotificationLogService _notificationLogService;
    private readonly ISmtpLogService _smtpLogService;
    private readonly IDeepCdrLogService _deepCdrLogService;
    /// <summary>
    /// Not a log service; only the storage auditor receives it, together with the post-actions
    /// auditor factory.
    /// </summary>
    private readonly IStorageProvider _storageProvider;
    private readonly ISecurityChecklistLogService _securityChecklistLogService;
    /// <summary>
    /// Turns the caller's user id into the User that every user-bound auditor carries; it is called
    /// once per Create call.
    /// </summary>
    private readonly IAuditorHelper _auditorHelper;
    private readonly IPostActionsAuditorFactory _postActionsAuditorFactory;
    private readonly IExternalLoggersLogService _externalLoggersLogService;
    private readonly IDataRetentionLogService _dataRetentionLogService;
    private readonly IApiKeyLogService _apiKeyLogService;
    private readonly ISsoConfigurationLogService _ssoConfigurationLogService;

	/// <summary>
	/// The parameter order differs from the field order (external loggers comes before the helper),
	/// so anyone constructing this directly must follow the parameter list, not the fields.
	/// </summary>
	public AuditorFactory
	(
        IAuthenticationLogService authenticationAuditLogService,
        IImportExportLogService importExportLogService,
        ILicenseLogService licenseLogService,
        IMetaDefenderLogService metaDefenderLogService,
        ICorePoolLogService corePoolLogService,
        IStorageLogService storageLogService,
        IUserLogService userLogService,
		IReportLogService reportLogService,
        INotificationLogService notificationLogService,
        ISmtpLogService smtpLogService,
        IDeepCdrLogService deepCdrLogService,
		IStorageProvider storageProvider,
		ISecurityChecklistLogService securityChecklistLogService,
		IExternalLoggersLogService externalLoggersLogService,
        IAuditorHelper auditorHelper,
        IPostActionsAuditorFactory postActionsAuditorFactory,
		IDataRetentionLogService dataRetentionLogService,
        IApiKeyLogService apiKeyLogService,
        ISsoConfigurationLogService ssoConfigurationLogService
	)
    {
        // Each dependency is checked here, so a null fails at construction and names its
        // parameter, instead of failing later inside an auditor. Note that
        // authenticationAuditLogService lands in _authenticationLogService.
        _authenticationLogService = authenticationAuditLogService ?? throw new ArgumentNullException(nameof(authenticationAuditLogService));
        _importExportLogService = importExportLogService ?? throw new ArgumentNullException(nameof(importExportLogService));
        _licenseLogService = licenseLogService ?? throw new ArgumentNullException(nameof(licenseLogService));
        _metaDefenderCoreLogService = metaDefenderLogService ?? throw new ArgumentNullException(nameof(metaDefenderLogService));
        _corePoolLogService = corePoolLogService ?? throw new ArgumentNullException(nameof(corePoolLogService));
        _storageLogService = storageLogService ?? throw new ArgumentNullException(nameof(storageLogService));
        _userLogService = userLogService ?? throw new ArgumentNullException(nameof(userLogService));
        _reportLogService = reportLogService ?? throw new ArgumentNullException(nameof(reportLogService));
        _notificationLogService = notificationLogService ?? throw new ArgumentNullException(nameof(notificationLogService));
        _smtpLogService = smtpLogService ?? throw new ArgumentNullException(nameof(smtpLogService));
        _deepCdrLogService = deepCdrLogService ?? throw new ArgumentNullException(nameof(deepCdrLogService));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _securityChecklistLogService = securityChecklistLogService ?? throw new ArgumentNullException(nameof(securityChecklistLogService));
        _externalLoggersLogService = externalLoggersLogService ?? throw new ArgumentNullException(nameof(externalLoggersLogService));
        _auditorHelper = auditorHelper ?? throw new ArgumentNullException(nameof(auditorHelper));
        _postActionsAuditorFactory = postActionsAuditorFactory ?? throw new ArgumentNullException(nameof(postActionsAuditorFactory));
        _dataRetentionLogService = dataRetentionLogService ?? throw new ArgumentNullException(nameof(dataRetentionLogService));
        _apiKeyLogService = apiKeyLogService ?? throw new ArgumentNullException(nameof(apiKeyLogService));
        _ssoConfigurationLogService = ssoConfigurationLogService ?? throw new ArgumentNullException(nameof(ssoConfigurationLogService));
    }
    /// <summary>
    /// Needs no user lookup and so is not async: the authentication auditor reads the user from
    /// each login or logout result it logs.
    /// </summary>
    public IAuthenticationAuditor CreateAuthenticationAuditor()
    {
        return new AuthenticationAuditor(_authenticationLogService);
    }

    /// <summary>
    /// Gets the same _userLogService as CreateUserAuditor, but no current user.
    /// </summary>
    public IRegisterAuditor CreateRegisterAuditor()
    {
        return new RegisterAuditor(_userLogService);
    }

    public async Task<IImportExportAuditor> CreateImportExportAuditor(string currentUserId)
    {
        // The lookup happens on every call, so building several auditors for one request costs one
        // GetCurrentUser call per auditor. The result is passed on unchanged, and
        // ConfigureAwait(false) means the continuation does not need the caller's context.
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new ImportExportAuditor(_importExportLogService, user);
    }

    public async Task<ILicenseAuditor> CreateLicenseAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new LicenseAuditor(_licenseLogService, user);
    }

    public async Task<IMetaDefenderCoreAuditor> CreateMetaDefenderCoreAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new MetaDefenderCoreAuditor(_metaDefenderCoreLogService, user);
    }

    public async Task<ICorePoolAuditor> CreateCorePoolAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new CorePoolAuditor(_corePoolLogService, user);
    }

    public async Task<IStorageAuditor> CreateStorageAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        // The only auditor built from more than a log service and a user: it also gets the storage
        // provider and the post-actions auditor factory.
        return new StorageAuditor(_storageLogService, _storageProvider, user, _postActionsAuditorFactory);
    }

    public async Task<IUserAuditor> CreateUserAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        // Shares _userLogService with the register auditor; this one also carries the acting user.
        return new UserAuditor(_userLogService, user);
    }

    public async Task<IReportAuditor> CreateReportAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new ReportAuditor(_reportLogService, user);
    }

    public async Task<INotificationAuditor> CreateNotificationAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new NotificationAuditor(_notificationLogService, user);
    }

    public async Task<ISmtpAuditor> CreateSmtpAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new SmtpAuditor(_smtpLogService, user);
    }

    public async Task<IDeepCdrAuditor> CreateDeepCdrAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new DeepCdrAuditor(_deepCdrLogService,user);
    }

    public async Task<ISecurityChecklistAuditor> CreateSecurityChecklistAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new SecurityChecklistAuditor(_securityChecklistLogService, user);
    }

    public async Task<IExternalLoggersAuditor> CreateExternalLoggersAuditor(string currentUserId)
    {
	    var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
	    // Same pattern as the other user-bound auditors: look up the user, then wrap it with the
	    // external loggers log service.
	    return new ExternalLoggersAuditor(_externalLoggersLogService, user);
    }

    public async Task<IDataRetentionAuditor> CreateDataRetentionAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new DataRetentionAuditor(_dataRetentionLogService, user);
    }

    public async Task<IApiKeyAuditor> CreateApiKeyAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        return new ApiKeyAuditor(_apiKeyLogService, user);
    }

    public async Task<ISsoConfigurationAuditor> CreateSsoConfigurationAuditor(string currentUserId)
    {
        var user = await _auditorHelper.GetCurrentUser(currentUserId).ConfigureAwait(false);
        // Like every user-bound Create method, any exception from GetCurrentUser reaches the
        // caller and no auditor is returned.
        return new SsoConfigurationAuditor(_ssoConfigurationLogService, user);
    }
}
