using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.license.client
{
    /// <summary>
    /// Client of the licensing service. The overloads without a request serve the single-tenant
    /// callers and send an empty tenant id; GetLicense returns null when no licence is stored.
    /// </summary>
    public interface ILicenseClient
    {
        Task<ActivationResponse> ActivateOnline(string activationKey, CancellationToken cancellationToken = default);
        Task<ActivationResponse> ActivateOnline(OnlineActivationRequest request, CancellationToken cancellationToken = default);
        Task<ActivationResponse> ActivateOffline(string licenseContent, CancellationToken cancellationToken = default);
        Task<ActivationResponse> ActivateOffline(OfflineActivationRequest request, CancellationToken cancellationToken = default);
        Task<LicenseResponse> GetLicense(CancellationToken cancellationToken = default);
        Task<LicenseResponse> GetLicense(GetLicenseRequest request, CancellationToken cancellationToken = default);
        Task<DeactivationResponse> Deactivate(CancellationToken cancellationToken = default);
        Task<DeactivationResponse> Deactivate(DeactivationRequest request, CancellationToken cancellationToken = default);
        Task<LicenseValidationResponse> Validate(CancellationToken cancellationToken = default);
        Task<LicenseValidationResponse> Validate(ValidateLicenseRequest request, CancellationToken cancellationToken = default);
        Task<DeploymentIdResponse> GetCurrentDeploymentId(CancellationToken cancellationToken = default);
    }
}
