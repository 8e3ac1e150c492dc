/*
 * Gathers the onboarding status shown to a client. This includes whether any user, storage or
 * MetaDefender Core server exists, and whether onboarding has been marked done. The existence
 * checks come from counts and an Any query on their providers. The done flag comes from a stored
 * onboarding record. When that record is missing, a record with the flag false is written first,
 * so later calls find it.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetOnboardingDtoQuery : IGetOnboardingDtoQuery
    {
        #region Private members

        private readonly IStorageProvider _storageProvider;
        private readonly IUserProvider _userProvider;
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
        private readonly IOnboardingProvider _onboardingProvider;

        #endregion

        #region Constructors

        public GetOnboardingDtoQuery(
            IStorageProvider storageProvider,
            IUserProvider userProvider,
            IMetaDefenderCoreProvider metaDefenderCoreProvider,
            IOnboardingProvider onboardingProvider)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
            _onboardingProvider = onboardingProvider ?? throw new ArgumentNullException(nameof(onboardingProvider));
        }

        #endregion

        #region Public methods

        public async Task<OnboardingDto> Execute(CancellationToken cancellationToken = default)
        {
            // Only zero versus nonzero matters here; for example, 3 storages and 0 servers give
            // HasStorageConfigured true and HasMetadefenderCoreConfigured false.
            long storagesCount = await _storageProvider.CountAll(cancellationToken).ConfigureAwait(false);
            long metadefenderCoreCount = await _metaDefenderCoreProvider.CountAll(cancellationToken).ConfigureAwait(false);
            bool hasUserConfigured = await _userProvider.Any(cancellationToken).ConfigureAwait(false);
            bool hasStoragesConfigured = storagesCount != 0;
            bool hasMetadefenderCoreConfigured = metadefenderCoreCount != 0;
            Models.Onboarding onboarding = await _onboardingProvider.Get(cancellationToken).ConfigureAwait(false);

            // An existing record is used as it is and nothing is written back.
            if (onboarding != null)
            {
                return new OnboardingDto
                {
                    HasUserConfigured = hasUserConfigured,
                    IsOnboardingDone = onboarding.IsOnboardingDone,
                    HasStorageConfigured = hasStoragesConfigured,
                    HasMetadefenderCoreConfigured = hasMetadefenderCoreConfigured,
                };
            }

            // A missing record is treated as onboarding not yet done, and a record saying so is
            // persisted.
            onboarding = new Models.Onboarding
            {
                // If not found in database that means that it was not done
                IsOnboardingDone = false
            };

            // This upsert is a write inside a read query. After it succeeds, the next call takes
            // the branch above. The response below still reports false.
            await _onboardingProvider.Upsert(onboarding, cancellationToken).ConfigureAwait(false);

            return new OnboardingDto
            {
                HasUserConfigured = hasUserConfigured,
                IsOnboardingDone = onboarding.IsOnboardingDone,
                HasStorageConfigured = hasStoragesConfigured,
                HasMetadefenderCoreConfigured = hasMetadefenderCoreConfigured,
            };
        }

        #endregion
    }
}
