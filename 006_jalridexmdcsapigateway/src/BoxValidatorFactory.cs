/*
 * Builds the Box validators used to test a storage, each given the same client and request
 * factories, plus the helper that turns their errors into results.
 */
using System;
using jalridex.mdcs.box;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// A user name picks the user validator, else a group name the group validator, else the whole
    /// enterprise is validated.
    /// </summary>
    internal sealed class BoxValidatorFactory : IBoxValidatorFactory
    {
        private readonly IBoxClientFactory _boxClientFactory;
        private readonly IBoxRequestsFactory _boxRequestsFactory;

        public BoxValidatorFactory(IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory)
        {
            _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
            _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
        }

        /// <summary>
        /// A non-blank userName wins even when a group is also given. Whitespace-only names count
        /// as absent, so group "Sales" with user " " gives the group validator, and neither name
        /// gives the enterprise validator.
        /// </summary>
        public IBoxValidatorBySource CreateBoxValidator(BoxStorage boxStorage, string groupName = null, string userName = null)
        {
            if (!string.IsNullOrWhiteSpace(userName))
            {
                return new BoxUserOrAppValidator(_boxClientFactory, _boxRequestsFactory, boxStorage, userName);
            }

            return string.IsNullOrWhiteSpace(groupName)
                ? new BoxEnterpriseValidator(_boxClientFactory, _boxRequestsFactory, boxStorage)
                : new BoxGroupValidator(_boxClientFactory, _boxRequestsFactory, boxStorage, groupName);
        }

        /// <summary>
        /// Each call returns a new helper; the helper keeps no fields.
        /// </summary>
        public IBoxValidatorErrorHelper CreateBoxValidatorErrorHelper() => new BoxValidatorErrorHelper();
    }
}
