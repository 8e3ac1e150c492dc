using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.microsoft;

public interface IGraphApiRequest<T>
{
    Task<T> Execute(CancellationToken cancellationToken = default);
}

/// <summary>
/// A listing delivered page by page; the next page is requested only when the caller asks for it.
/// </summary>
public interface IGraphApiPagedRequest<T>
{
    IAsyncEnumerable<IEnumerable<T>> Execute(CancellationToken cancellationToken = default);
}

/// <summary>
/// One Graph call run under the retry policy. The last failure is thrown as the part's own
/// exception; a cancellation asked for by the caller passes unwrapped.
/// </summary>
internal sealed class GraphApiRequest<T> : IGraphApiRequest<T>
{
    private readonly IAsyncPolicy _retryPolicy;
    private readonly string _operation;
    private readonly Func<CancellationToken, Task<T>> _action;
    private readonly Func<string, Exception, MicrosoftGraphStorageException> _wrapException;

    public GraphApiRequest(IAsyncPolicy retryPolicy, string operation, Func<CancellationToken, Task<T>> action,
        Func<string, Exception, MicrosoftGraphStorageException> wrapException)
    {
        _retryPolicy = retryPolicy;
        _operation = operation;
        _action = action;
        _wrapException = wrapException;
    }

    public async Task<T> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            return await _retryPolicy.ExecuteAsync((_, token) => _action(token),
                new RequestContext { OperationKey = _operation }.ToPollyContext(), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            throw _wrapException($"{_operation} failed: {e.Message}", e);
        }
    }
}
