/*
 * Empty query message: sending it through MediatR asks for every scan pool with its instances.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdcs.scanning.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetMultipleScanPoolsQueryRequest : IRequest<GetMultipleScanPoolsQueryResponse>
{
}
