/*
 * Change made to an external logger, as recorded in logs.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ExternalLoggerLogAction
{
    Add,
    Update,
    Delete,
    UpdateStatus,
}
