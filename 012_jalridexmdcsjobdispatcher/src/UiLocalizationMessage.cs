/*
 * English message texts that mostly match the keys in UiLocalizationKey by name, such as
 * AnErrorOccurred and GetDocumentLibrariesError. Because they are const, their values are compiled
 * into every calling assembly, and those callers must be rebuilt when a text changes.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
public static class UiLocalizationMessage
{
    public const string SuccessfulRequest = "Successful request";
    public const string AnErrorOccurred = "An error occured";
    public const string GetDocumentLibrariesError = "Failed to retrieve all document libraries. Please check your connection, proxy or anything else that can block the communication";
    public const string DeltaSubscriptionError =
        "Failed to create or validate the SharePoint subscription. Please ensure the MDSS deployment uses HTTPS with a valid certificate.";
}
