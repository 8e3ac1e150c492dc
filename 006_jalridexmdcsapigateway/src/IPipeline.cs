/*
 * Generic asynchronous request handler; the cancellation token is required, and TRequest is
 * contravariant.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IPipeline<in TRequest, TResponse>
    {
        Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
    }
}
