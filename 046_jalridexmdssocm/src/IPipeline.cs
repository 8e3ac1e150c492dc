namespace jalridex.mdss.ocm;

/// <summary>
/// Pipeline abstraction that mirrors MediatR's handler signature.
/// </summary>
public interface IPipeline<in TRequest, TResponse>
{
    /// <summary>
    /// Has the same shape as MediatR's handler, so a handler can also implement this interface.
    /// </summary>
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}
