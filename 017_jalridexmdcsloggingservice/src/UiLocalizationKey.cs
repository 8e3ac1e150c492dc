using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// UI localization keys used for localizing messages in the client application.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationKey
{
    #region AuditLogs
    /// <summary>
    /// Gets the localization key of the message displayed when retrieving audit logs fails.
    /// </summary>
    public static string FailedToRetrieveLogsFromDatabase => "REST_API_MSG_FAILED_TO_RETRIEVE_AUDIT_LOGS";
    #endregion

    #region SendLogs
    /// <summary>
    /// Gets the localization key of the message displayed when retrieving a external logger fails.
    /// </summary>
    public static string FailedToRetrieveExternalLogger => "REST_API_MSG_FAILED_TO_RETRIEVE_EXTERNAL_LOGGER";

    /// <summary>
    /// Gets the localization key of the message displayed when adding a external logger fails.
    /// </summary>
    public static string FailedToAddExternalLogger => "REST_API_MSG_FAILED_TO_ADD_EXTERNAL_LOGGER";

    /// <summary>
    /// Gets the localization key of the message displayed when updating a external logger fails.
    /// </summary>
    public static string FailedToUpdateExternalLogger => "REST_API_MSG_FAILED_TO_UPDATE_EXTERNAL_LOGGER";

    /// <summary>
    /// Gets the localization key of the message displayed when updating a external logger fails because it is already enabled.
    /// </summary>
    public static string FailedToUpdateExternalLoggerAlreadyEnabled => "REST_API_MSG_FAILED_TO_UPDATE_EXTERNAL_LOGGER_ALREADY_ENABLED";

    /// <summary>
    /// Gets the localization key of the message displayed when updating a external logger fails because it is already disabled.
    /// </summary>
    public static string FailedToUpdateExternalLoggerAlreadyDisabled => "REST_API_MSG_FAILED_TO_UPDATE_EXTERNAL_LOGGER_ALREADY_DISABLED";

    /// <summary>
    /// Gets the localization key of the message displayed when testing a external logger configuration fails.
    /// </summary>
    public static string FailedToTestExternalLoggerConfiguration => "REST_API_MSG_FAILED_TO_TEST_EXTERNAL_LOGGER_CONFIGURATION";

    /// <summary>
    /// Gets the localization key of the message displayed when deleting a external logger fails because the logger is not found.
    /// </summary>
    public static string FailedToDeleteExternalLoggerNotFound => "REST_API_MSG_FAILED_TO_DELETE_EXTERNAL_LOGGER_NOT_FOUND";

    /// <summary>
    /// Gets the localization key of the message displayed when updating a external logger fails because the logger is not found.
    /// </summary>
    public static string FailedToUpdateExternalLoggerNotFound => "REST_API_MSG_FAILED_TO_UPDATE_EXTERNAL_LOGGER_NOT_FOUND";

    /// <summary>
    /// Gets the localization key of the message displayed when deleting a external logger fails due to internal error.
    /// </summary>
    public static string FailedToDeleteExternalLogger => "REST_API_MSG_FAILED_TO_DELETE_EXTERNAL_LOGGER";

    /// <summary>
    /// Gets the localization key of the message displayed when add to send logs failed. The configuration already exists.
    /// </summary>
    public static string FailedToAddSameConfigurationExists => "REST_API_MSG_FAILED_TO_ADD_EXTERNAL_LOGGER_SAME_CONFIG";

    /// <summary>
    /// Gets the localization key of the message displayed when edit to send logs failed. The configuration already exists.
    /// </summary>
    public static string FailedToUpdateSameConfigurationExists => "REST_API_MSG_FAILED_TO_UPDATE_EXTERNAL_LOGGER_SAME_CONFIG";

    /// <summary>
    /// Gets the localization key of the message displayed when a external logger information is added successfully.
    /// </summary>
    public static string SuccessfullyAddedExternalLogger => "REST_API_MSG_ADD_EXTERNAL_LOGGER_SUCCESS";

    /// <summary>
    /// Gets the localization key of the message displayed when a external logger information is updated successfully.
    /// </summary>
    public static string SuccessfullyUpdatedExternalLogger => "REST_API_MSG_UPDATE_EXTERNAL_LOGGER_SUCCESS";

    /// <summary>
    /// Gets the localization key of the message displayed when a external logger information is deleted successfully.
    /// </summary>
    public static string SuccessfullyDeletedExternalLogger => "REST_API_MSG_DELETE_EXTERNAL_LOGGER_SUCCESS";

    /// <summary>
    /// Gets the localization key of the message displayed when retrieving external loggers fails.
    /// </summary>
    public static string FailedToRetrieveExternalLoggersConfigsFromDatabase => "REST_API_MSG_FAILED_TO_RETRIEVE_EXTERNAL_LOGGERS";

    /// <summary>
    /// Gets the localization key of the message displayed when adding a send logs fails because the maximum number allowed per integration type is exceeded.
    /// </summary>
    public static string FailedToAddExternalLoggerNumberExceeded => "REST_API_MSG_FAILED_TO_ADD_EXTERNAL_LOGGER_NUMBER_EXCEEDED";

    /// <summary>
    /// Gets the localization key of the message displayed when editing a send logs fails because the maximum number allowed per integration type is exceeded.
    /// </summary>
    public static string FailedToUpdateExternalLoggerNumberExceeded => "REST_API_MSG_FAILED_TO_UPDATE_EXTERNAL_LOGGER_NUMBER_EXCEEDED";
    #endregion
}
