/*
 * Handler result for a storage update, adding the updated storage and the previous storage as
 * optional strings to the shared result fields.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    public sealed class UpdateStorageCommandResponse : HandlerResponse
    {
        public string? UpdatedStorage { get; set; }
        public string? OldStorage { get; set; }
    }
}
