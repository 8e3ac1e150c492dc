using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Default UI messages matching the localization keys.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationMessage
{
    #region SendLogs
    /// <summary>
    /// Gets the message displayed when retrieving a external logger fails.
    /// </summary>
    public static string FailedToRetrieveExternalLogger => "We were unable to retrieve external loggers";
    #endregion

    #region AuditLogs
    /// <summary>
    /// Gets the message displayed when retrieving audit logs fails.
    /// </summary>
    public static string FailedToRetrieveLogsFromDatabase => "We were unable to retrieve latest logs.";
    #endregion

    #region SendLogs
    /// <summary>
    /// Gets the message displayed when adding a external logger fails.
    /// </summary>
    public static string FailedToAddExternalLogger => "We were unable to add the external logger configuration.";

    /// <summary>
    /// Gets the message displayed when updating a external logger fails.
    /// </summary>
    public static string FailedToUpdateExternalLogger => "We were unable to update the external logger configuration.";

    /// <summary>
    /// Gets the message displayed when updating a external logger fails because it is already enabled.
    /// </summary>
    public static string FailedToUpdateExternalLoggerAlreadyEnabled => "We were unable to enable the external logger because it is already enabled.";

    /// <summary>
    /// Gets the message displayed when updating a external logger fails because it is already disabled.
    /// </summary>
    public static string FailedToUpdateExternalLoggerAlreadyDisabled => "We were unable to disable the external logger because it is already disabled.";

    /// <summary>
    /// Gets the message displayed when testing a external logger configuration fails.
    /// </summary>
    public static string FailedToTestExternalLoggerConfiguration => "The provided configuration is not valid. Please try again.";

    /// <summary>
    /// Gets the message displayed when deleting a external logger fails because the logger is not found.
    /// </summary>
    public static string FailedToDeleteExternalLoggerNotFound => "We were unable to delete the requested external logger because it was not found";

    /// <summary>
    /// Gets the message displayed when updating a external logger fails because the logger is not found.
    /// </summary>
    public static string FailedToUpdateExternalLoggerNotFound => "We were unable to update the requested external logger because it was not found";

    /// <summary>
    /// Gets the message displayed when deleting a external logger fails due to internal error.
    /// </summary>
    public static string FailedToDeleteExternalLogger => "We were unable to delete the requested external logger. Please try again.";

    /// <summary>
    /// Gets the message displayed when add to send logs failed. The configuration already exists.
    /// </summary>
    public static string FailedToAddSameConfigurationExists => "Unable to add external logger configuration. An external logger with the same configuration already exists.";

    /// <summary>
    /// Gets the message displayed when edit to send logs failed. The configuration already exists.
    /// </summary>
    public static string FailedToUpdateSameConfigurationExists => "Unable to update external logger configuration. An external logger with the same configuration already exists.";

    /// <summary>
    /// Gets the message displayed when a external logger information is added successfully.
    /// </summary>
    public static string SuccessfullyAddedExternalLogger => "External logger configuration was added successfully.";

    /// <summary>
    /// Gets the message displayed when a external logger information is updated successfully.
    /// </summary>
    public static string SuccessfullyUpdatedExternalLogger => "External logger configuration was updated successfully.";

    /// <summary>
    /// Gets the message displayed when a external logger information is deleted successfully.
    /// </summary>
    public static string SuccessfullyDeletedExternalLogger => "External logger was deleted successfully.";

    /// <summary>
    /// Gets the message displayed when retrieving external loggers fails.
    /// </summary>
    public static string FailedToRetrieveExternalLoggersConfigsFromDatabase => "We were unable to retrieve external loggers configurations.";

    /// <summary>
    /// Gets the message displayed when adding a send logs fails because the maximum number allowed per integration type is exceeded.
    /// </summary>
    public static string FailedToAddExternalLoggerNumberExceeded => "We were unable to add the external logger, because the maximum number allowed per integration type is exceeded.";

    /// <summary>
    /// Gets the message displayed when editing a send logs fails because the maximum number allowed per integration type is exceeded.
    /// </summary>
    public static string FailedToUpdateExternalLoggerNumberExceeded => "We were unable to update the external logger, because the maximum number allowed per integration type is exceeded.";
    #endregion
}
