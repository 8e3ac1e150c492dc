/*
 * Supplies the Polly async retry policy that the Graph request factories receive.
 */
using Polly;

namespace jalridex.mdcs.microsoft;

public interface IGraphApiRetryPolicyFactory
{
    IAsyncPolicy CreateRetryPolicy();
}
