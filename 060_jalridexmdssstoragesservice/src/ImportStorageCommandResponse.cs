/*
 * Import result; ImportedStorageId and IsFirstStorage are set only on success, so the handler's
 * error responses leave them null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    public sealed class ImportStorageCommandResponse : HandlerResponse
    {
        public string? ImportedStorageId { get; set; }

        public bool? IsFirstStorage { get; set; }
    }
}
