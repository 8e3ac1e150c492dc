/*
 * Narrows the shared enrollment validation to CM10: a record passes only if it is Enrolled, its
 * CmVersion is not "8", and ServerApi, AgentToken and InstanceId are all non-blank. Both CM10 jobs
 * call ValidateCm10EnrollmentAsync and afterwards dereference those fields with !.
 */
using jalridex.mdss.database.common;

namespace jalridex.mdcs.job.dispatcher;

internal static class Cm10JobHelpers
{
    internal static Task<OcmInformation?> ValidateCm10EnrollmentAsync(
        ISettingsRepository settingsRepository,
        IOcmInformationRepository ocmInformationRepository,
        string jobName,
        CancellationToken cancellationToken)
    {
        return OcmEnrollmentHelpers.ValidateEnrollmentAsync(
            settingsRepository, ocmInformationRepository, jobName,
            checkOcmInformation: CheckOcmInformation,
            checkOcmFields: CheckOcmFields,
            cancellationToken);
    }

    private static bool CheckOcmInformation(OcmInformation ocmInformation) =>
        ocmInformation.EnrollStatus == EnrollStatus.Enrolled &&
        ocmInformation.CmVersion != "8";

    private static bool CheckOcmFields(OcmInformation ocmInformation) =>
        !string.IsNullOrWhiteSpace(ocmInformation.ServerApi) &&
        !string.IsNullOrWhiteSpace(ocmInformation.AgentToken) &&
        !string.IsNullOrWhiteSpace(ocmInformation.InstanceId);
}
