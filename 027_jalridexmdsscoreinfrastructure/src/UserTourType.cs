/*
 * Guided UI tour a user can complete.
 */
namespace jalridex.mdss.core.infrastructure;

public enum UserTourType
{
    OnboardingUi,
    WorkflowUi,
    StorageUnits,
}
