/*
 * Outcome of changing an external logger; Success is 0, the rest are failures.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ModifyExternalLoggerLogResult
{
    Success,
    Failed,
    FailedAlreadyExists,
    FailedAlreadyEnabledDisabled,
    FailedToTest,
    FailedToNotFound,
    FailedNumberOfIntegrationsExceeded,
}
