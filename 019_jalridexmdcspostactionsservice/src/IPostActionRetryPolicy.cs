/*
 * Creates a Polly async retry policy and optionally takes PostActionException values to ignore.
 */
using Polly.Retry;

namespace jalridex.mdcs.post.actions.service;

public interface IPostActionRetryPolicy
{
    AsyncRetryPolicy CreateRetryPolicy(IEnumerable<PostActionException>? ignoredErrorCodes = null);
}
