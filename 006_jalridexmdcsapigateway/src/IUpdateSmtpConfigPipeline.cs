/*
 * Defines a pipeline that handles an UpdateSmtpConfigCommandRequest and returns its response; the
 * cancellation token must always be passed.
 */
using MediatR;
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateSmtpConfigPipeline
    {
        Task<UpdateSmtpConfigCommandResponse> Handle(UpdateSmtpConfigCommandRequest request, CancellationToken cancellationToken);
    }
}
