/*
 * Localization keys for REST messages. Each key is built at compile time by prepending
 * REST_API_MSG_, so Success becomes REST_API_MSG_SUCCESS. The prefix itself stays private.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationKey
{
    private const string RestApiMsg = "REST_API_MSG_";
    public const string Success = $"{RestApiMsg}SUCCESS";
    public const string AnErrorOccurred = $"{RestApiMsg}AN_ERROR_OCCURRED";
    public const string GetDocumentLibrariesError = $"{RestApiMsg}GRAPH_DOCUMENT_LIBRARIES_ERROR";
    public const string DeltaSubscriptionError = $"{RestApiMsg}GRAPH_DELTA_SUBSCRIPTION_ERROR";
}
