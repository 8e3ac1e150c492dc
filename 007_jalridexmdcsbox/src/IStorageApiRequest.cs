/*
 * Common contract for a one-shot asynchronous storage call that yields a T and accepts a
 * cancellation token.
 */
namespace jalridex.mdcs.box;

public interface IStorageApiRequest<T>
{
    Task<T> Execute(CancellationToken cancellationToken = default);
}
