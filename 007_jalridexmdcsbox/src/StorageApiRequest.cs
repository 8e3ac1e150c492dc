using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

/// <summary>
/// One storage API call run under a retry policy. Subclasses give the call, the context logged on
/// each retry, and the mapping of the final failure; cancellation is passed through unwrapped.
/// </summary>
public abstract class StorageApiRequest<T> : IStorageApiRequest<T>
{
    private readonly IAsyncPolicy _asyncRetryPolicy;

    protected StorageApiRequest(IAsyncPolicy asyncRetryPolicy)
    {
        _asyncRetryPolicy = asyncRetryPolicy ?? throw new ArgumentNullException(nameof(asyncRetryPolicy));
    }

    public async Task<T> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            return await _asyncRetryPolicy
                .ExecuteAsync(DoAction(), GetContext().ToPollyContext(), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            HandleException(exception);
            throw;
        }
    }

    protected abstract Func<Context, CancellationToken, Task<T>> DoAction();

    /// <summary>Turns the last failure into the part's own exception; rethrows it unchanged if it returns.</summary>
    protected abstract void HandleException(Exception exception);

    protected abstract RequestContext GetContext();
}
