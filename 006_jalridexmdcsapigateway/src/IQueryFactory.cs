/*
 * Groups the gateway's read-side entry points. Each method takes the ids, filters or parameter
 * objects one lookup needs and returns a query interface specific to it. The lookups cover files,
 * Core servers, storages with their users and locations, scans, settings, the license, users and
 * security checklists.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IQueryFactory
    {
        /// <summary>
        /// Returns another factory rather than a query, so user lookups are built one level further
        /// down.
        /// </summary>
        IUserQueryFactory GetUserQueryFactory();

        IGetFileDtoQuery GetFileDtoQuery(string fileId);

        IEnumerateFilesDtoQuery EnumerateFilesDtoQuery(EnumerateFilesParameters enumerateFilesParameters);

        IEnumerateMetaDefenderCoreServersDtoQuery EnumerateMetaDefenderCoreServersDtoQuery(string corePoolId);

        IGetMetaDefenderCoreServerDtoQuery GetMetaDefenderCoreServerDtoQuery(string metaDefenderCoreId);

        /// <summary>
        /// Needs both a scan id and an active file id to identify its target.
        /// </summary>
        IGetActiveScanByIdDtoQuery GetActiveScanByIdDtoQuery(string scanId, string activeFileId);

        IGetRealTimeProtectionDtoQuery GetRealTimeProtectionDtoQuery(string storageId);

        IEnumerateStoragesDtoQuery EnumerateStoragesDtoQuery();

        IGetStorageDtoQuery GetStorageDtoQuery(string storageId);

        IExportSettingsQuery ExportSettingsQuery(ExportSettingsParameters exportSettingsParameters);

        IGetOnboardingDtoQuery GetOnboardingDtoQuery();

        ICountFinishedScansDtoQuery CountFinishedScansDtoQuery(string storageId);

        IGetSmtpConfigDtoQuery GetSmtpConfigDtoQuery();

        IGetEmailNotificationsConfigDtoQuery GetEmailNotificationsConfigDtoQuery();

        /// <summary>
        /// Storage users and storage locations take the same pair of arguments: a storage id and a
        /// free-text filter string.
        /// </summary>
        IEnumerateStorageUsersQuery EnumerateStorageUsersQuery(string storageId, string filter);

        IEnumerateStorageLocationsQuery EnumerateStorageLocationsQuery(string storageId, string filter);

        IGetLicenseValidationQuery GetLicenseValidationQuery();

        IGetRetentionConfigDtoQuery GetRetentionConfigDtoQuery();

        /// <summary>
        /// The only paged method here, taking startIndex and count as ints alongside a search term.
        /// </summary>
        IEnumerateActiveUsersDtoQuery EnumerateActiveUsersDtoQuery(int startIndex, int count, string searchTerm);

        IEnumerateUserRequestsDtoQuery EnumerateUserRequestsDtoQuery();

        /// <summary>
        /// Built from the same AuthenticateUserParameters that user authentication uses.
        /// </summary>
        IValidatePasswordQuery ValidatePasswordQuery(AuthenticateUserParameters authenticateUserParameters);

        IGetLastCompletedScanQuery GetLastCompletedScanQuery(string storageId);

        IRetrieveUserNameFromStorageQuery RetrieveUserNameFromStorageQuery(string storageId, string userId);

        IRetrieveLocationNameFromStorageQuery RetrieveLocationNameFromStorageQuery(string storageId, string locationId);

        IGetSecurityChecklistQuery GetSecurityChecklistQuery(string storageId);

        IGetSecurityChecklistInfoQuery GetSecurityChecklistInfoQuery(string storageId);
    }
}
