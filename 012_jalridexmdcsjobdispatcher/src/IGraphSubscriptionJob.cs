/*
 * A job that also answers graph subscription requests with a GraphSubscriptionRpcResponse.
 */
using jalridex.mdss.eventbus;

namespace jalridex.mdcs.job.dispatcher;

internal interface IGraphSubscriptionJob : IJob, IDisposable
{
    Task<GraphSubscriptionRpcResponse> HandleGraphSubscription(GraphSubscriptionEvent message, CancellationToken cancellationToken);
}
