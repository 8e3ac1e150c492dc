/*
 * Names the user actions that can be logged.
 */
namespace jalridex.mdss.identity.service;

public enum UserLogAction
{
    Create,
    Register,
    UpdateRole,
    Remove,
    Update,
    ResetPassword,
}
