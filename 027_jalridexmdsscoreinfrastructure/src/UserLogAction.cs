/*
 * Change made to a user account, as recorded in logs.
 */
namespace jalridex.mdss.core.infrastructure;

public enum UserLogAction
{
    Create,
    Register,
    UpdateRole,
    Remove,
    Update,
    ResetPassword,
}
