/*
 * Looks for a stored core that duplicates a new one and returns it, or null when nothing matches.
 * Cloud entries are matched by URL and pool id, and other cores by IP, workflow rule and pool id.
 * Either way, all stored cores are loaded, and the first one the comparer built with the chosen
 * strategy calls equal is returned.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using static jalridex.mdcs.models.MetaDefenderEqualityStrategy;

namespace jalridex.mdcs.api.gateway
{
    public class ValidateSameMetaDefenderCoreConfigCommandHandler : IRequestHandler<ValidateSameMetaDefenderCoreCommandRequest, ValidateSameMetaDefenderCoreCommandResponse>
    {
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;


        public ValidateSameMetaDefenderCoreConfigCommandHandler(IMetaDefenderCoreProvider metaDefenderCoreProvider)
        {
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        }


        public async Task<ValidateSameMetaDefenderCoreCommandResponse> Handle(ValidateSameMetaDefenderCoreCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // IsMdCloud picks the strategy: cloud entries are compared by URL, everything else by
            // IP and workflow rule.
            MetaDefenderCore core = request.MetaDefenderCore.IsMdCloud()
                ? await GetCloudWithSameUrl(request.MetaDefenderCore, cancellationToken).ConfigureAwait(false)
                : await GetCoreWithSameIpAndWorkflowRule(request.MetaDefenderCore, cancellationToken).ConfigureAwait(false);

            // A null MetaDefenderCore in the response means no duplicate, which is how the add
            // pipeline reads it.
            return new ValidateSameMetaDefenderCoreCommandResponse
            {
                MetaDefenderCore = core
            };
        }




        private async Task<MetaDefenderCore> GetCoreWithSameIpAndWorkflowRule(MetaDefenderCore newMetaDefenderCore, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // With no IP or no workflow rule there is nothing to compare, so the core counts as
            // unique. For example, a core whose ping failed has an empty Ip and is never flagged
            // as a duplicate.
            if (string.IsNullOrWhiteSpace(newMetaDefenderCore?.Ip) || string.IsNullOrWhiteSpace(newMetaDefenderCore.WorkflowRule))
            {
                return null;
            }

            var sameMetaDefenderCore = await GetMatchingMetaDefender(newMetaDefenderCore, ByIpAndWorkflowRuleAndCorePoolId, cancellationToken).ConfigureAwait(false);

            return sameMetaDefenderCore;
        }

        private async Task<MetaDefenderCore> GetCloudWithSameUrl(MetaDefenderCore newMetaDefenderCore, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A missing or blank URL also counts as no duplicate.
            if (string.IsNullOrWhiteSpace(newMetaDefenderCore?.Url))
            {
                return null;
            }

            var sameMetaDefenderCore = await GetMatchingMetaDefender(newMetaDefenderCore, ByUrlAndCorePoolId, cancellationToken).ConfigureAwait(false);

            return sameMetaDefenderCore;
        }

        private async Task<MetaDefenderCore> GetMatchingMetaDefender(MetaDefenderCore newMetaDefenderCore,
            MetaDefenderEqualityStrategy equalityStrategy, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Every stored core is loaded and compared in memory, with a new comparer created per
            // element. The first match in provider order wins.
            var metaDefenderServers = await _metaDefenderCoreProvider.GetAll(cancellationToken).ConfigureAwait(false);

            var validateSameResult = metaDefenderServers.FirstOrDefault(m => new MetaDefenderEqualityComparer(equalityStrategy)
                .Equals(m, newMetaDefenderCore));

            return validateSameResult;
        }
    }
}
