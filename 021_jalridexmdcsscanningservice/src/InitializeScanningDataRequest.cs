/*
 * MediatR request asking for the scanning data of one object, identified by ObjectId, together
 * with its scan-ready event.
 */
using jalridex.mdcs.common;
using MediatR;

namespace jalridex.mdcs.scanning.service
{

    public sealed class InitializeScanningDataRequest : IRequest<InitializeScanningDataResponse>
    {
        public required string ObjectId { get; init; }

        public required ObjectReadyForScanEvent Message { get; init; }

        public IEnumerable<string> Passwords { get; set; }


    }
}
