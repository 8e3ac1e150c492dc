/*
 * Decides whether an on-premises OCM cycle should go ahead and returns the stored OCM record only
 * when all checks pass. It returns null when the deployment type is not on-premises, when the read
 * fails, when no record exists, or when either caller-supplied predicate rejects the record.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;
using IOcmInformationRepository = jalridex.mdss.database.common.IOcmInformationRepository;
using ISettingsRepository = jalridex.mdss.database.common.ISettingsRepository;

namespace jalridex.mdcs.job.dispatcher;

internal static class OcmEnrollmentHelpers
{
    internal static async Task<OcmInformation?> ValidateEnrollmentAsync(
        ISettingsRepository settingsRepository,
        IOcmInformationRepository ocmInformationRepository,
        string jobName,
        Func<OcmInformation, bool> checkOcmInformation,
        Func<OcmInformation, bool> checkOcmFields,
        CancellationToken cancellationToken)
    {
        var deploymentType = await settingsRepository.GetDeploymentType(cancellationToken);
        if (!DeploymentType.OnPremises.EqualsString(deploymentType?.Value))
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
            // A read failure is logged as a warning and returned as null, so callers skip the
            // cycle instead of getting an exception.
            Log.Warning(ex,
                "{JobName}: Could not read OCM state — skipping cycle",
                jobName);
            return null;
        }

        // The predicates short-circuit in order: checkOcmFields is never called when
        // checkOcmInformation returns false.
        return ocmInformation is not null
               && checkOcmInformation(ocmInformation)
               && checkOcmFields(ocmInformation)
            ? ocmInformation
            : null;
    }
}
