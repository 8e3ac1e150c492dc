/*
 * Asynchronous query returning a T, with an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IQuery<T>
    {
        public Task<T> Execute(CancellationToken cancellationToken = default);
    }
}
