/*
 * States of an action on an object; value 2 is unused, 3 to 5 follow from CannotBeApplied, and 10
 * to 15 track progress.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ObjectActionState
{
    NotApplied,
    Applied,
    CannotBeApplied = 3,
    Error,
    SanitizationSkipped,
    Success = Applied,
    Completed = Applied,
    Failed = Error,
    ActionFailed = Error,
    RemediationFailed = Error,
    RemediationNotApplied = NotApplied,
    RemediationCannotBeApplied = CannotBeApplied,
    Pending = 10,
    InProgress = 11,
    Cancelled = 12,
    SkippedDueToPendingRemediation = 13,
    ApplyAction = 14,
    ComputeTransformedFile = 15,
}
