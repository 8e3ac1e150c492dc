/*
 * Gathers the item, user and group request factories and the client factory behind one entry point
 * that hands out request facades. Each Create call returns a new facade over the same injected
 * factories. Only the users facade also receives the client factory.
 */
using System;
using Polly.Retry;

namespace jalridex.mdcs.box
{
    public sealed class BoxRequestsFactory : IBoxRequestsFactory
    {
        private readonly IBoxItemsRequestsFactory _boxItemsRequestsFactory;
        private readonly IBoxUsersRequestsFactory _boxUsersRequestsFactory;
        private readonly IBoxGroupsRequestsFactory _boxGroupsRequestsFactory;
        private readonly IBoxClientFactory _boxClientFactory;

        public BoxRequestsFactory(
            IBoxItemsRequestsFactory boxItemsRequestsFactory,
            IBoxUsersRequestsFactory boxUsersRequestsFactory,
            IBoxGroupsRequestsFactory boxGroupsRequestsFactory,
            IBoxClientFactory boxClientFactory)
        {
            // All four dependencies are required; a null one fails construction with
            // ArgumentNullException.
            _boxItemsRequestsFactory = boxItemsRequestsFactory ?? throw new ArgumentNullException(nameof(boxItemsRequestsFactory));
            _boxUsersRequestsFactory = boxUsersRequestsFactory ?? throw new ArgumentNullException(nameof(boxUsersRequestsFactory));
            _boxGroupsRequestsFactory = boxGroupsRequestsFactory ?? throw new ArgumentNullException(nameof(boxGroupsRequestsFactory));
            _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
        }

        /// <summary>
        /// No state is kept between calls, so a facade can be created for each operation.
        /// </summary>
        public IBoxItemsRequests CreateBoxItemsRequests()
        {
            return new BoxItemsRequests(_boxItemsRequestsFactory);
        }

        public IBoxGroupsRequests CreateBoxGroupsRequests()
        {
            return new BoxGroupsRequests(_boxGroupsRequestsFactory);
        }

        public IBoxUsersRequests CreateBoxUsersRequests()
        {
            return new BoxUsersRequests(_boxUsersRequestsFactory, _boxClientFactory);
        }
    }
}
