/*
 * Defines a deactivation command whose Execute takes only cancellation and returns a
 * DeactivationDto.
 */
using Grpc.Core;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway
{
    public interface IDeactivationCommand
    {
        Task<DeactivationDto> Execute(CancellationToken cancellationToken = default);
    }
}
