/*
 * Supplies the Polly async policy that the Box request objects take.
 */
using Polly;

namespace jalridex.mdcs.box;

public interface IBoxRetryPolicyFactory
{
    IAsyncPolicy CreateBoxRetryPolicy();
}
