/*
 * Logs license deactivation from its DTO, and license activation from its DTO plus the
 * LicenseAction performed.
 */
using System.Threading.Tasks;
using System.Threading;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface ILicenseAuditor
    {
        Task LogLicenseDeactivation(DeactivationDto resultDeactivationDto, CancellationToken cancellationToken = default);
        Task LogLicenseActivation(ActivationDto resultActivationDto, LicenseAction action, CancellationToken cancellationToken = default);
    }
}
