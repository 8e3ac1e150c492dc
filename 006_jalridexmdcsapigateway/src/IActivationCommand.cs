/*
 * Defines the contract for an activation command whose Execute takes only a cancellation token and
 * returns an ActivationDto.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;

namespace jalridex.mdcs.api.gateway
{
    public interface IActivationCommand
    {
        Task<ActivationDto> Execute(CancellationToken cancellationToken = default);
    }
}
