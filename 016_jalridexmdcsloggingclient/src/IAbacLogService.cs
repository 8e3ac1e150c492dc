using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Audit contract for role and permission changes on users. Every method takes only the user, so
/// the entry can name who was affected but not which role or permission changed. Success and
/// failure are separate methods rather than one method with a result flag, so each outcome gets its
/// own audit event. The parameter descriptions disagree on whether the user is the target or the
/// actor: for the delete methods it is the one who performed the deletion, for assignment and
/// removal it is the one affected. Callers must pass the user that each method's description names,
/// or the audit trail attributes the change to the wrong person. The cancellation token defaults,
/// so callers that omit it cannot abort a pending write. Role replacement has its own pair of
/// events, distinct from a removal followed by an assignment, so a replace should be logged once
/// through those methods and not as two separate entries.
/// </summary>
public interface IAbacLogService
{
    /// <summary>
    /// Records an audit log event for assigning a role to a user.
    /// </summary>
    /// <param name="user">The user to whom the role was assigned.</param>
    /// <param name="cancellationToken">Token used to observe cancellation requests during the logging operation.</param>
    Task LogRoleAssigned(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log entry for a failed attempt to assign a role to a user.
    /// </summary>
    /// <param name="user">The user for whom the role assignment failed.</param>
    /// <param name="cancellationToken">A token to observe while waiting for the asynchronous log-writing operation.</param>
    Task LogRoleAssignFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log entry indicating that a role was removed from a user.
    /// </summary>
    /// <param name="user">The user their roles were removed.</param>
    /// <param name="cancellationToken">A token to observe for cancellation of the asynchronous logging operation.</param>
    Task LogRoleRemoved(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log event for a failed attempt to remove a role from a user.
    /// </summary>
    /// <param name="user">The user for whom the role removal failed.</param>
    /// <param name="cancellationToken">A token to observe while waiting for the asynchronous log operation.</param>
    Task LogRoleRemoveFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs that a new user role was successfully created and associated with a user.
    /// </summary>
    /// <param name="user">The user for whom the role was created.</param>
    Task LogRoleCreated(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log entry indicating that creating a user role failed.
    /// </summary>
    /// <param name="user">The user whose role creation was attempted.</param>
    Task LogRoleCreateFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit event indicating that a role was deleted.
    /// </summary>
    /// <param name="user">The user who performed the role deletion.</param>
    Task LogRoleDeleted(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log entry indicating that deleting a user role failed.
    /// </summary>
    /// <param name="user">The user whose role deletion was attempted.</param>
    /// <param name="cancellationToken">A token used to observe cancellation requests.</param>
    Task LogRoleDeleteFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log event for assigning a permission to the specified user.
    /// </summary>
    /// <param name="user">The user information to audit the permission assignment.</param>
    /// <param name="cancellationToken">A token to observe while catching the with-cancellation requests.</param>
    Task LogPermissionAssigned(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log entry indicating that assigning a permission to a user failed.
    /// </summary>
    /// <param name="user">The user for whom the permission assignment failed.</param>
    /// <param name="cancellationToken">A token to observe while waiting for the log operation to complete.</param>
    Task LogPermissionAssignFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit entry indicating that one of the permissions assigned to the specified user has been removed.
    /// </summary>
    /// <param name="user">The user who had the permission removed.</param>
    Task LogPermissionRemoved(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log entry indicating that the removal of permissions from a user failed.
    /// </summary>
    /// <param name="user">The user associated with the permission removal attempt.</param>
    /// <param name="cancellationToken">A token that can be used to cancel the logging operation.</param>
    Task LogPermissionRemoveFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit log event indicating that a user's roles were replaced successfully.
    /// </summary>
    /// <param name="user">The user whose roles were replaced by new roles.</param>
    Task LogRolesReplaced(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records an audit event indicating that a user's roles were not replaced successfully.
    /// </summary>
    /// <param name="user">The user whose roles were failed to be replaced.</param>
    Task LogRolesReplaceFailed(UserDto user, CancellationToken cancellationToken = default);
}
