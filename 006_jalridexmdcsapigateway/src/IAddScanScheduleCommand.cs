/*
 * Defines a command whose Execute takes no input besides cancellation and returns a RestResponse.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IAddScanScheduleCommand
    {
        Task<RestResponse> Execute(CancellationToken cancellationToken = default);
    }
}
