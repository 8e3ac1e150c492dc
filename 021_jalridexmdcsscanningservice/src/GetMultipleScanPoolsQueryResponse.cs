/*
 * Query result that adds the converted pool list to the shared result, message and key fields.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetMultipleScanPoolsQueryResponse : HandlerResponse
{
    public IEnumerable<ScanPoolDto> ScanPools { get; init; }
}
