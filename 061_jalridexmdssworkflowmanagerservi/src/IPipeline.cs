/*
 * Generic asynchronous request-to-response step with cancellation, contravariant in the request
 * type.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IPipeline<in TRequest, TResponse>
{
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}
