namespace jalridex.mdcs.models;

/// <summary>
/// User changes that get logged, from creation to password reset.
/// </summary>
public enum UserLogAction
{
    Create,
    Register,
    UpdateRole,
    Remove,
    Update,
    ResetPassword
}
