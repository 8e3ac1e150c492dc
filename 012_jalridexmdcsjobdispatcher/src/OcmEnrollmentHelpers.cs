using Jalridex.Mdss.Core.Infrastructure.Extension;
using Jalridex.Mdss.Database.Common;
using Serilog;
using IOcmInformationRepository = Jalridex.Mdss.Database.Common.IOcmInformationRepository;
using ISettingsRepository = Jalridex.Mdss.Database.Common.ISettingsRepository;
using OcmDeploymentSettingsKeys = Jalridex.Mdss.Database.Common.Constants.OcmDeploymentSettingsKeys;

namespace Jalridex.Mdcs.Job.Dispatcher;

internal static class OcmEnrollmentHelpers
{
    /// <summary>
    /// Returns the OCM record only when the deployment is enrolled, the record reads without error,
    /// and both caller checks pass; every other case yields null so the caller skips the cycle.
    /// </summary>
    internal static async Task<OcmInformation?> ValidateEnrollmentAsync(
        ISettingsRepository settingsRepository,
        IOcmInformationRepository ocmInformationRepository,
        string jobName,
        Func<OcmInformation, bool> checkOcmInformation,
        Func<OcmInformation, bool> checkOcmFields,
        CancellationToken cancellationToken)
    {
        var deploymentType = await settingsRepository.GetDeploymentType(cancellationToken);
        // A missing deployment type setting is treated as not enrolled.
        if (!deploymentType?.Value.EqualsString(OcmDeploymentSettingsKeys.Enrolled.DeploymentType) ?? true)
        {
            return null;
        }

        OcmInformation? ocmInformation;
        try
        {
            ocmInformation = await ocmInformationRepository.GetFirst(cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Warning(ex,
                "{JobName}: Could not read OCM state — skipping cycle",
                jobName);
            return null;
        }

        // checkOcmFields is evaluated only after checkOcmInformation passes.
        return ocmInformation is not null
               && checkOcmInformation(ocmInformation)
               && checkOcmFields(ocmInformation)
            ? ocmInformation
            : null;
    }
}
