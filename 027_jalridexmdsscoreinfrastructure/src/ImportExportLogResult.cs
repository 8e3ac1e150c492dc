/*
 * Outcome of a configuration import or export: Success is 0, each failure reason 1 to 7.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ImportExportLogResult
{
    Success,
    FailedToUpgradeConfigFile,
    FailedRequestBodyIsEmpty,
    FailedToActivateLicense,
    FailedToDeserializeConfigFile,
    FailedOutdatedVersion,
    FailedInvalidConfigFile,
    FailedWrongPassword,
}
