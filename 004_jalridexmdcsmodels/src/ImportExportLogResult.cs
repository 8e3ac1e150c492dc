/*
 * Outcome codes for configuration import and export, with one success and four failure reasons.
 */
namespace jalridex.mdcs.models;

public enum ImportExportLogResult
{
    Success,
    FailedToUpgradeConfigFile,
    FailedRequestBodyIsEmpty,
    FailedToActivateLicense,
    FailedToDeserializeConfigFile,
}
