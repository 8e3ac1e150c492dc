/*
 * Generic request-response step that takes one request and asynchronously returns its response.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IPipeline<in TRequest, TResponse>
{
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}
