/*
 * Builds one auditor per audit area. The authentication and register auditors are made
 * synchronously and take no user. Every other creator is asynchronous and takes a currentUserId,
 * so it must be awaited before the auditor can be used.
 */
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IAuditorFactory
    {
        IAuthenticationAuditor CreateAuthenticationAuditor();
        IRegisterAuditor CreateRegisterAuditor();
        /// <summary>
        /// From here on, each creator is bound to the id of the acting user and returns a Task of
        /// its auditor.
        /// </summary>
        Task<IImportExportAuditor> CreateImportExportAuditor(string currentUserId);
        Task<IMetaDefenderCoreAuditor> CreateMetaDefenderCoreAuditor(string currentUserId);
        Task<ICorePoolAuditor> CreateCorePoolAuditor(string currentUserId);
        Task<IStorageAuditor> CreateStorageAuditor(string currentUserId);
        Task<ILicenseAuditor> CreateLicenseAuditor(string currentUserId);
        Task<IUserAuditor> CreateUserAuditor(string currentUserId);
        Task<IReportAuditor> CreateReportAuditor(string currentUserId);
        Task<INotificationAuditor> CreateNotificationAuditor(string currentUserId);
        Task<ISmtpAuditor> CreateSmtpAuditor(string currentUserId);
        Task<IDeepCdrAuditor> CreateDeepCdrAuditor(string currentUserId);
        Task<ISecurityChecklistAuditor> CreateSecurityChecklistAuditor(string currentUserId);
        Task<IExternalLoggersAuditor> CreateExternalLoggersAuditor(string currentUserId);
        Task<IDataRetentionAuditor> CreateDataRetentionAuditor(string currentUserId);
        Task<IApiKeyAuditor> CreateApiKeyAuditor(string currentUserId);
        Task<ISsoConfigurationAuditor> CreateSsoConfigurationAuditor(string currentUserId);
    }
}
