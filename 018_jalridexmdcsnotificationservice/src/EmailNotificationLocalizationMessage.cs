/*
 * English subject lines and text fragments for the notification mails. Fixed subjects are
 * constants, and small methods insert names or choose wording based on whether an account request
 * was approved.
 */
using System.Globalization;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.notification.service;

internal static class EmailNotificationLocalizationMessage
{
    public const string UpdateUserEmailSubject = "Your account information was updated";
    public const string ResetPasswordEmailSubject = "Reset your password";
    public const string ResetPasswordCompletedEmailSubject = "Your password was changed";

    public static string ScanReportGeneratedEmailSubject(string scanName) => $"Scan report for \"{scanName}\" is ready";
    /// <summary>
    /// Reads blockedFile.Name directly, so a null file throws NullReferenceException.
    /// </summary>
    public static string BlockedFileEmailSubject(File blockedFile) => $"File \"{blockedFile.Name}\" was blocked";
    public static string NewUserRegisteredEmailSubject(string userFullName) => $"New user request from {userFullName}";
    public static string NewUserRequestProcessedEmailSubject(bool isAccountActivated) =>
        isAccountActivated ? "Your account request was approved" : "Your account request was declined";
    /// <summary>
    /// The "f" format with the invariant culture gives the full date with a short time, so the text
    /// does not depend on the server's locale.
    /// </summary>
    public static string NewUserRequestRegistrationDate(DateTime date) => date.ToString("f", CultureInfo.InvariantCulture);
    public static string NewUserRequestProcessedResultString(bool isAccountActivated) => isAccountActivated ? "approved" : "declined";
    public static string NewUserRequestProcessedNextSteps(bool isAccountActivated, string loginUrl) =>
        isAccountActivated ? $"You can now sign in at {loginUrl}." : "Contact your administrator for more details.";
    /// <summary>
    /// The prefix follows the outcome: an approved request reads "Activated on …" and a declined
    /// one "Processed on …", followed by the same "f"-formatted date.
    /// </summary>
    public static string NewUserRequestProcessedDate(bool isAccountActivated, DateTime date) =>
        (isAccountActivated ? "Activated on " : "Processed on ") + date.ToString("f", CultureInfo.InvariantCulture);
}
