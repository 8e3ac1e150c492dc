/*
 * Generic async handler turning a request into a response; TRequest is contravariant.
 */
namespace jalridex.mdss.storages;

public interface IPipeline<in TRequest, TResponse>
{
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}
