/*
 * Asynchronous command contracts whose results must derive from RestResponse. The parameterised
 * form takes its input contravariantly; the plain form takes only a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface ICommandWithParams<TResult, in T> where TResult : RestResponse
    {
        Task<TResult> Execute(T item, CancellationToken cancellationToken = default);
    }

    public interface ICommand<T> where T : RestResponse
    {
        Task<T> Execute(CancellationToken cancellationToken = default);
    }
}
