/*
 * Partition check result; when the handler reports a failure, IsValid is left at its default of
 * false.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    public sealed class ValidateStoragePartitionCommandResponse : HandlerResponse
    {
        public bool IsValid { get; set; }
    }
}
