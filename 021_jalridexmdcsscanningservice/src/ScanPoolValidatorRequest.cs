/*
 * Request carrying the scan pool entity whose name is to be validated.
 */
using MediatR;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class ScanPoolValidatorRequest : IRequest<ScanPoolValidatorResponse>
    {
        internal required ScanPool ScanPool { get; init; }
    }
}
