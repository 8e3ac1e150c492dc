/*
 * Query result holding the resolved scan pool DTO when the lookup succeeds.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service
{
    [System.Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    internal sealed class GetSingleScanPoolQueryResponse : HandlerResponse
    {
        /// <summary>
        /// Null on every not-found response.
        /// </summary>
        internal ScanPoolDto? ScanPool { get; init; }
    }
}
