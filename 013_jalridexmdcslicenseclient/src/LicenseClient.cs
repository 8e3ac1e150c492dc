/*
 * Wraps the licensing gRPC service as async methods for activation, license lookup, deactivation,
 * validation and deployment id. Each operation asks the injected factory for a fresh licensing
 * client on every call and awaits a single unary call. Each string or parameterless overload only
 * builds the matching request message and delegates to the request overload. Only GetLicense
 * translates an error; every other method lets RpcException and cancellation reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace jalridex.mdcs.license.client
{
    public sealed class LicenseClient : ILicenseClient
    {
        private readonly ILicenseClientFactory _licenseClientFactory;

        public LicenseClient(ILicenseClientFactory licenseClientFactory)
        {
            // A null factory is rejected at construction, so later calls can use it without a
            // check.
            _licenseClientFactory = licenseClientFactory ?? throw new ArgumentNullException(nameof(licenseClientFactory));
        }

        /// <summary>
        /// Builds an OnlineActivationRequest holding just the key and returns the request
        /// overload's task.
        /// </summary>
        public Task<ActivationResponse> ActivateOnline(string activationKey, CancellationToken cancellationToken = default) =>
            ActivateOnline(new OnlineActivationRequest()
            {
                ActivationKey = activationKey
            }, cancellationToken);

        public async Task<ActivationResponse> ActivateOnline(OnlineActivationRequest request, CancellationToken cancellationToken = default)
        {
            // The client is created per call, so no client or channel is kept between calls to
            // this class.
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.OnlineActivationAsync(request, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Wraps the license content in an OfflineActivationRequest and delegates.
        /// </summary>
        public Task<ActivationResponse> ActivateOffline(string licenseContent, CancellationToken cancellationToken = default) =>
            ActivateOffline(new OfflineActivationRequest()
            {
                LicenseContent = licenseContent
            }, cancellationToken);

        public async Task<ActivationResponse> ActivateOffline(OfflineActivationRequest request, CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.OfflineActivationAsync(request, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Sends an empty GetLicenseRequest, so the same NotFound-to-null handling applies.
        /// </summary>
        public Task<LicenseResponse> GetLicense(CancellationToken cancellationToken = default) =>
            GetLicense(new GetLicenseRequest(), cancellationToken);

        /// <summary>
        /// The service answers NotFound when no licence is stored; that comes back as null.
        /// </summary>
        public async Task<LicenseResponse> GetLicense(GetLicenseRequest request, CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            // Only the NotFound status is caught. Any other status code, and a cancelled call,
            // still throws to the caller.
            try
            {
                return await client.GetLicenseAsync(request, cancellationToken: cancellationToken);
            }
            catch (RpcException exception) when (exception.StatusCode == StatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a DeactivationRequest with no fields set.
        /// </summary>
        public Task<DeactivationResponse> Deactivate(CancellationToken cancellationToken = default) =>
            Deactivate(new DeactivationRequest(), cancellationToken);

        public async Task<DeactivationResponse> Deactivate(DeactivationRequest request, CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.DeactivationAsync(request, cancellationToken: cancellationToken);
        }

        public Task<LicenseValidationResponse> Validate(CancellationToken cancellationToken = default) =>
            Validate(new ValidateLicenseRequest(), cancellationToken);

        public async Task<LicenseValidationResponse> Validate(ValidateLicenseRequest request, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before a client is created, so an already cancelled token
            // faults the task with OperationCanceledException and never contacts the service.
            cancellationToken.ThrowIfCancellationRequested();

            var client = _licenseClientFactory.CreateLicensingClient();
            return await client.ValidateLicenseAsync(request, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Has no request overload. The call takes the protobuf Empty message as its argument.
        /// </summary>
        public async Task<DeploymentIdResponse> GetCurrentDeploymentId(CancellationToken cancellationToken = default)
        {
            var client = _licenseClientFactory.CreateLicensingClient();

            return await client.GetCurrentDeploymentIdAsync(new Empty(), cancellationToken: cancellationToken);
        }
    }
}
