/*
 * Turns each role and permission outcome into an AbacLog entry and awaits the inherited
 * PublishAddLogEvent with the caller's cancellation token. Every method does the same two steps:
 * it builds the entry with AbacLog.CreateLog from a LogType, the user, a level and a fixed
 * message, then publishes it. Successes use AuditLogLevel.Info and failures use
 * AuditLogLevel.Error, while each success and failure pair shares one LogType, so the level and
 * message are what tell the two outcomes apart. The class keeps no state of its own; the event bus
 * factory and tenant provider go straight to the LogService base constructor.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Provides logging services for Abac actions.
/// </summary>
public sealed class AbacLogService
(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider
) : LogService(eventBusFactory, eventBusTenantProvider), IAbacLogService
{
    /// <inheritdoc />
    public async Task LogRoleAssigned(UserDto user, CancellationToken cancellationToken = default)
    {
        // No role identifier is passed, so the entry holds only what CreateLog takes from the
        // user, plus this fixed text.
        var log = AbacLog.CreateLog(LogType.AbacRoleAssigned, user, AuditLogLevel.Info, "Role was assigned to a user");
        
        // The publish is awaited, so an exception from PublishAddLogEvent reaches the caller of
        // LogRoleAssigned instead of being lost.
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRoleAssignFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // Error level marks the failed attempt. The type stays AbacRoleAssigned so both outcomes fall
        // under one operation.
        var log = AbacLog.CreateLog(LogType.AbacRoleAssigned, user, AuditLogLevel.Error, "Role could not be assigned to a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRoleRemoved(UserDto user, CancellationToken cancellationToken = default)
    {
        // Removal has its own type, AbacRoleRemoved, so it is never grouped with assignments.
        var log = AbacLog.CreateLog(LogType.AbacRoleRemoved, user, AuditLogLevel.Info, "Role was removed from a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }

    /// <inheritdoc />
    public async Task LogRoleRemoveFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // Shares AbacRoleRemoved with LogRoleRemoved; only the Error level and the message mark
        // this as the failed removal.
        var log = AbacLog.CreateLog(LogType.AbacRoleRemoved, user, AuditLogLevel.Error, "Role could not be removed from a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRoleCreated(UserDto user, CancellationToken cancellationToken = default)
    {
        // Custom role creation has its own type, AbacRoleCreated, kept apart from assigning an
        // existing role to a user.
        var log = AbacLog.CreateLog(LogType.AbacRoleCreated, user, AuditLogLevel.Info, "Custom role was created");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRoleCreateFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // Failed creation keeps AbacRoleCreated and switches to Error, following the same pairing
        // rule as the other failures.
        var log = AbacLog.CreateLog(LogType.AbacRoleCreated, user, AuditLogLevel.Error, "Custom role could not be created");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRoleDeleted(UserDto user, CancellationToken cancellationToken = default)
    {
        // Deleting a custom role is logged as AbacRoleDeleted, which is separate from
        // AbacRoleRemoved, the type used for taking a role away from a user.
        var log = AbacLog.CreateLog(LogType.AbacRoleDeleted, user, AuditLogLevel.Info, "Custom role was deleted");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRoleDeleteFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        var log = AbacLog.CreateLog(LogType.AbacRoleDeleted, user, AuditLogLevel.Error, "Custom role could not be deleted");
        
        await PublishAddLogEvent(log, cancellationToken);
    }

    /// <inheritdoc />
    public async Task LogPermissionAssigned(UserDto user, CancellationToken cancellationToken = default)
    {
        // Permissions use their own AbacPermission types, so a permission change is never filed
        // under a role type.
        var log = AbacLog.CreateLog(LogType.AbacPermissionAssigned, user, AuditLogLevel.Info, "Permission was assigned to a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogPermissionAssignFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        var log = AbacLog.CreateLog(LogType.AbacPermissionAssigned, user, AuditLogLevel.Error, "Permission could not be assigned to a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogPermissionRemoved(UserDto user, CancellationToken cancellationToken = default)
    {
        var log = AbacLog.CreateLog(LogType.AbacPermissionRemoved, user, AuditLogLevel.Info, "Permission was removed from a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }

    /// <inheritdoc />
    public async Task LogPermissionRemoveFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // Failed permission removal shares AbacPermissionRemoved with the success entry and
        // differs only in level and message.
        var log = AbacLog.CreateLog(LogType.AbacPermissionRemoved, user, AuditLogLevel.Error, "Permission could not be removed from a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRolesReplaced(UserDto user, CancellationToken cancellationToken = default)
    {
        // A replacement is logged as one AbacRolesReplaced entry, not as separate assign and remove
        // entries.
        var log = AbacLog.CreateLog(LogType.AbacRolesReplaced, user, AuditLogLevel.Info, "Roles were replaced for a user");
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogRolesReplaceFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // The failure entry keeps the AbacRolesReplaced type so it pairs with the success entry above.
        var log = AbacLog.CreateLog(LogType.AbacRolesReplaced, user, AuditLogLevel.Error, "Roles could not be replaced for a user");
       
        // As in every method here, the entry is published even for a failure, so failed attempts
        // appear in the log next to the successful ones.
        await PublishAddLogEvent(log, cancellationToken);
    }
}
