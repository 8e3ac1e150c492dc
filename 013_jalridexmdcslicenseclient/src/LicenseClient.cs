using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;

namespace jalridex.mdcs.license.client
{
    /// <summary>
    /// Thin wrapper over the licensing gRPC service. Each call asks the factory for a fresh client,
    /// and LicenseClientFactory builds a new channel each time, so no connection state is kept
    /// between calls.
    /// </summary>
    public sealed class LicenseClient : ILicenseClient
    {
        private readonly ILicenseClientFactory _licenseClientFactory;

        public LicenseClient(ILicenseClientFactory licenseClientFactory)
        {
            _licenseClientFactory = licenseClientFactory ?? throw new ArgumentNullException(nameof(licenseClientFactory));
        }

        /// <summary>
        /// activationKey is passed through unchecked, so a null key makes the protobuf setter throw
        /// before any call is made.
        /// </summary>
        public async Task<ActivationResponse> ActivateOnline(string activationKey, CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.OnlineActivationAsync(new OnlineActivationRequest()
            {
                ActivationKey = activationKey
            }, cancellationToken: cancellationToken);
        }

        public async Task<ActivationResponse> ActivateOffline(string licenseContent, CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.OfflineActivationAsync(new OfflineActivationRequest()
            {
                LicenseContent = licenseContent
            }, cancellationToken: cancellationToken);
        }

        public async Task<LicenseResponse> GetLicense(CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.GetLicenseAsync(new Empty(), cancellationToken: cancellationToken);
        }

        public async Task<DeactivationResponse> Deactivate(CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.DeactivationAsync(new Empty(), cancellationToken: cancellationToken);
        }

        public async Task<LicenseValidationResponse> Validate(CancellationToken cancellationToken = default)
        {
            // Fails fast before a channel is built; the other methods leave cancellation to the
            // gRPC call.
            cancellationToken.ThrowIfCancellationRequested();

            var client = _licenseClientFactory.CreateLicensingClient();
            return await client.ValidateLicenseAsync(new Empty(), cancellationToken: cancellationToken);
        }
    }
}
