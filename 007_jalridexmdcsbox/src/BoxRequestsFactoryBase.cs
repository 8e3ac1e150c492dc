/*
 * Gives each request factory one Box retry policy, requested once in the constructor and shared by
 * every request that factory builds.
 */
using System;
using Polly;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    public class BoxRequestsFactoryBase
    {
        protected readonly IAsyncPolicy BoxRetryPolicy;

        protected BoxRequestsFactoryBase(IBoxRetryPolicyFactory retryPolicyFactory)
        {
            var policyFactory = retryPolicyFactory ?? throw new ArgumentNullException(nameof(retryPolicyFactory));
            BoxRetryPolicy = policyFactory.CreateBoxRetryPolicy();
        }
    }
}
