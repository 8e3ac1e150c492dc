/*
 * Query carrying the filter whose id or type selects the scan pool.
 */
using MediatR;

namespace jalridex.mdcs.scanning.service
{
    [System.Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    internal sealed class GetSingleScanPoolQueryRequest : IRequest<GetSingleScanPoolQueryResponse>
    {
        /// <summary>
        /// Null or empty filter values lead the handler to a not-found response.
        /// </summary>
        internal SingleScanPoolFilter SingleScanPoolFilter { get; init; }
    }
}
