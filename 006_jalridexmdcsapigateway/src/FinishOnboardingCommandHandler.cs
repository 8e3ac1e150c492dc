/*
 * Handles the MediatR request that marks onboarding complete. It reads the current onboarding
 * record, sets its done flag and writes it back through the same provider. When no record exists
 * yet, it builds a new one with only the done flag set, so the upsert stores a completed state in
 * both cases.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using MediatR;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class FinishOnboardingCommandHandler : IRequestHandler<FinishOnBoardingCommandRequest>
    {
        private readonly IOnboardingProvider _onboardingProvider;

        public FinishOnboardingCommandHandler(IOnboardingProvider onboardingProvider)
        {
            _onboardingProvider = onboardingProvider ?? throw new ArgumentNullException(nameof(onboardingProvider));
        }

        public async Task Handle(FinishOnBoardingCommandRequest request, CancellationToken cancellationToken)
        {
            // Stops before any read or write if cancellation was already requested.
            cancellationToken.ThrowIfCancellationRequested();

            var onboarding = await _onboardingProvider.Get(cancellationToken).ConfigureAwait(false);
            if (onboarding is null)
            {
                onboarding = new Onboarding()
                {
                    IsOnboardingDone = true
                };
            }
            else
            {
                onboarding.IsOnboardingDone = true;
            }

            await _onboardingProvider.Upsert(onboarding, cancellationToken).ConfigureAwait(false);

            return;
        }
    }
}
