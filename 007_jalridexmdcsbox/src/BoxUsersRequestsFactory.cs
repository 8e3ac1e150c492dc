/*
 * Builds user lookups (enterprise listing, current user and user by ID), each using the shared
 * retry policy from BoxRequestsFactoryBase.
 */
using Polly.Retry;

namespace jalridex.mdcs.box
{
    public sealed class BoxUsersRequestsFactory : BoxRequestsFactoryBase, IBoxUsersRequestsFactory
    {
        public BoxUsersRequestsFactory(IBoxRetryPolicyFactory retryPolicyFactory) : base(retryPolicyFactory)
        {
        }

        public IBoxEnterpriseUsersRetriever RetrieveEnterpriseUsers(IBoxClient userClient, uint limit, bool autoPaginate, string filter = null)
        {
            // The retriever takes autoPaginate before limit, the reverse of this method's
            // parameter order; filter defaults to null.
            return new BoxEnterpriseUsersRetriever(userClient, autoPaginate, limit, BoxRetryPolicy, filter);
        }

        public IBoxCurrentUserRetriever RetrieveCurrentUser(IBoxClient userClient)
        {
            return new BoxCurrentUserRetriever(userClient, BoxRetryPolicy);
        }

        public IBoxUserRetriever RetrieveUserById(IBoxClient userClient, string userId)
        {
            return new BoxUserInformationRetriever(userClient, userId, BoxRetryPolicy);
        }
    }
}
