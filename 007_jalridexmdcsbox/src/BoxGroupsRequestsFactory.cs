/*
 * Builds group requests that list a group's members or all groups matching a filter, each using
 * the shared retry policy from BoxRequestsFactoryBase.
 */
using Box.V2.Models;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    public sealed class BoxGroupsRequestsFactory : BoxRequestsFactoryBase, IBoxGroupsRequestsFactory
    {
        public BoxGroupsRequestsFactory(IBoxRetryPolicyFactory retryPolicyFactory) : base(retryPolicyFactory)
        {
        }

        /// <summary>
        /// A null limit is passed through unchanged to the retriever.
        /// </summary>
        public IBoxGroupMembersRetriever GetGroupMembers(IBoxClient userClient, string groupId, int? limit = null)
        {
            return new BoxGroupMembersRetriever(userClient, groupId, limit, BoxRetryPolicy);
        }

        public IBoxAllGroupsRetriever GetAllGroups(IBoxClient userClient, string filter)
        {
            return new BoxAllGroupsRetriever(userClient, filter, BoxRetryPolicy);
        }
    }
}
