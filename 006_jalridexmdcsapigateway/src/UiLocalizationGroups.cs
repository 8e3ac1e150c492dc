/*
 * Groups of localization keys and matching default English messages for user-facing API failures.
 * Each key class pairs with a message class whose properties share its names, so a caller reads
 * the same property from both to get a key and its text. The properties are computed getters that
 * return constant strings.
 */
namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Update storage failures: an invalid access key pair, an invalid credentials file and an
    /// unusable share path.
    /// </summary>
    internal sealed class UiLocalizationKeyUpdateStorage
    {
        public string FailedAccessKeyIdOrSecretKeyInvalid => "REST_API_MSG_UPDATE_STORAGE_FAILED_ACCESS_KEY_OR_SECRET_KEY_INVALID";
        public string FailedInvalidCredentialsFile => "REST_API_MSG_UPDATE_STORAGE_FAILED_INVALID_CREDENTIALS_FILE";
        public string FailedSharePathUriMissing => "REST_API_MSG_UPDATE_STORAGE_FAILED_SHARE_PATH_URI_MISSING";
    }

    internal sealed class UiLocalizationMessageUpdateStorage
    {
        public string FailedAccessKeyIdOrSecretKeyInvalid => "Unable to update storage. The access key ID or the secret key is invalid";
        public string FailedInvalidCredentialsFile => "Unable to update storage. The credentials file is invalid";
        public string FailedSharePathUriMissing => "Unable to update storage. The share path is not a valid path";
    }

    /// <summary>
    /// Scan schedule deletion fails with this key when the given list of ids is invalid.
    /// </summary>
    internal sealed class UiLocalizationKeyScanSchedules
    {
        public string UnableToDeleteScanSchedulesInvalidListOfIds => "REST_API_MSG_UNABLE_TO_DELETE_SCAN_SCHEDULES_INVALID_LIST_OF_IDS";
    }

    internal sealed class UiLocalizationMessageScanSchedules
    {
        public string UnableToDeleteScanSchedulesInvalidListOfIds => "We were unable to delete scan schedules. The list of IDs is invalid.";
    }

    /// <summary>
    /// Messages for scan configuration updates that fail on post actions or on a storage that
    /// cannot be found. This group has no key class in this set.
    /// </summary>
    internal sealed class UiLocalizationMessagePostActions
    {
        public string UpdateScanConfigFailedCannotProcessPostActionsConfig => "Unable to update the scan configuration. The post actions configuration can not be processed";
        public string UpdateScanConfigFailedStorageNotFound => "Unable to update the scan configuration. The storage could not be found";
    }
}
