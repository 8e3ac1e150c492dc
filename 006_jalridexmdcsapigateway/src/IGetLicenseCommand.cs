/*
 * Defines a command whose Execute takes only cancellation and returns a LicenseDto.
 */
using Grpc.Core;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway
{
    public interface IGetLicenseCommand
    {
        Task<LicenseDto> Execute(CancellationToken cancellationToken = default);
    }
}
