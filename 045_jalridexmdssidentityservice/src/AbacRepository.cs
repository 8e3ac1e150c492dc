/*
 * Provides Entity Framework Core data access for roles, permissions, role bindings and direct user
 * permissions. Reads run untracked and eagerly include related data. Changes to role-permission
 * links instead load tracked entities, edit the collections and call SaveChangesAsync. Deletes by
 * id go through ExecuteTenantDeleteAsync, which is handed the tenant provider. Time-limited grants
 * count as active when ExpiresAt is null or later than the current UTC time, and
 * ReplaceUserRoleBindings wraps its delete and insert in one transaction run by the context's
 * execution strategy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Every write method calls SaveChangesAsync itself, so each call is saved on its own and callers
/// cannot batch several calls into one save.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class AbacRepository : IAbacRepository
{
    /// <summary>
    /// All queries and saves use this one context, so entities loaded with AsTracking in one call
    /// stay attached to it for later calls on the same instance.
    /// </summary>
    private readonly IdentityDbContext _dbContext;
    /// <summary>
    /// Used only as an argument to ExecuteTenantDeleteAsync in the delete methods.
    /// </summary>
    private readonly ITenantProvider _tenantProvider;

    public AbacRepository(IdentityDbContext dbContext, ITenantProvider tenantProvider)
    {
        _dbContext = dbContext;
        _tenantProvider = tenantProvider;
    }
    /// <summary>
    /// Returns every role with its permissions, untracked; an empty table yields an empty list, not
    /// null.
    /// </summary>
    public async Task<IEnumerable<Role>> GetAllRoles(CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Roles
            .AsNoTracking()
            .Include(r => r.Permissions)
            .ToListAsync(cancellationToken);

        return result;
    }
    /// <summary>
    /// The name comparison is translated to SQL, so case sensitivity follows the database
    /// collation; if several roles share a name, the first row returned wins.
    /// </summary>
    public async Task<Role?> GetRoleByName(string name, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Roles
            .AsNoTracking()
            .Include(r => r.Permissions)
            .FirstOrDefaultAsync(r => r.Name == name, cancellationToken);

        return result;
    }
    public async Task<Role?> GetRoleById(Guid id, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Roles
            .AsNoTracking()
            .Include(r => r.Permissions)
            .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);

        return result;
    }



    /// <summary>
    /// Attaching each permission first marks it Unchanged, so adding the role inserts only the role
    /// and its join rows. Without this, Add would track the permissions as new and try to insert
    /// them again. Attach throws if another instance with the same key is already tracked.
    /// </summary>
    public async Task<bool> AddRole(Role role, CancellationToken cancellationToken = default)
    {
        foreach (var perm in role.Permissions)
        {
            _dbContext.Permissions.Attach(perm);
        }

        _dbContext.Roles.Add(role);
        var rows = await _dbContext.SaveChangesAsync(cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// Returns false when no row matched the id, for example when the role is already gone.
    /// </summary>
    public async Task<bool> DeleteRole(Guid id, CancellationToken cancellationToken = default)
    {
        var rows = await _dbContext.Roles
            .Where(r => r.Id == id)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// A binding is active when it never expires or expires after now; for example, ExpiresAt one
    /// minute in the past makes it inactive. AnyAsync returns only a bool, so no entities are
    /// tracked.
    /// </summary>
    public async Task<bool> HasActiveRoleBindings(Guid roleId, CancellationToken cancellationToken = default)
    {
        var now = DateTime.UtcNow;
        var result = await _dbContext.RoleBindings
             .AnyAsync(rb => rb.RoleId == roleId
                 && (rb.ExpiresAt == null || rb.ExpiresAt > now), cancellationToken);

        return result;
    }

    /// <summary>
    /// Returns false only when the role is missing. Otherwise it renames the role and rebuilds its
    /// permission set from the ids given. Ids with no matching permission are silently dropped,
    /// duplicate ids match once, and an empty list leaves the role with no permissions.
    /// </summary>
    public async Task<bool> UpdateRole(Guid id, string newName, List<Guid> permissionIds, CancellationToken cancellationToken = default)
    {
        var role = await _dbContext.Roles
            .AsTracking()
            .Include(r => r.Permissions)
            .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);

        if (role == null) return false;

        // Update name
        role.Name = newName;

        // Clear and update permissions
        role.Permissions.Clear();
        // Contains is translated to an SQL IN filter over permissionIds. The results are tracked
        // so that adding them to the tracked role changes the join table.
        var permissions = await _dbContext.Permissions
            .AsTracking()
            .Where(p => permissionIds.Contains(p.Id))
            .ToListAsync(cancellationToken);

        foreach (var perm in permissions)
        {
            role.Permissions.Add(perm);
        }

        // The saved row count is ignored, so the method reports true even when nothing actually
        // changed.
        await _dbContext.SaveChangesAsync(cancellationToken);
        return true;
    }

    // Permission Operations
    public async Task<IEnumerable<Permission>> GetAllPermissions(CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Permissions
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return result;
    }

    /// <summary>
    /// Both fields must match exactly. For example, action "read" with resource "orders" is true
    /// only if one row has both values.
    /// </summary>
    public async Task<bool> PermissionExists(string action, string resource, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Permissions
            .AnyAsync(p => p.Action == action && p.Resource == resource, cancellationToken);

        return result;
    }

    public async Task<Permission?> GetPermissionById(Guid permissionId, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Permissions
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == permissionId, cancellationToken);

        return result;
    }

    /// <summary>
    /// Includes the linked roles and direct user grants so the caller can see where the permission
    /// is in use.
    /// </summary>
    public async Task<Permission?> GetPermissionByIdWithUsage(Guid permissionId, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Permissions
            .AsNoTracking()
            .Include(p => p.Roles)
            .Include(p => p.UserPermissions)
            .FirstOrDefaultAsync(p => p.Id == permissionId, cancellationToken);

        return result;
    }

    /// <summary>
    /// Returns true when at least one row was written.
    /// </summary>
    public async Task<bool> AddPermission(Permission permission, CancellationToken cancellationToken = default)
    {
        _dbContext.Permissions.Add(permission);
        var rows = await _dbContext.SaveChangesAsync(cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// Returns false when no permission had this id.
    /// </summary>
    public async Task<bool> DeletePermission(Guid id, CancellationToken cancellationToken = default)
    {
        var rows = await _dbContext.Permissions
            .Where(p => p.Id == id)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return rows > 0;
    }

    // Role-Permission Relationships
    public async Task<bool> AddPermissionToRole(Guid roleId, Guid permissionId, CancellationToken cancellationToken = default)
    {
        // Both entities are loaded tracked so that adding the permission to the role's collection
        // makes SaveChangesAsync insert the join row. The method returns false if either the role
        // or the permission does not exist.
        var role = await _dbContext.Roles
            .AsTracking()
            .Include(r => r.Permissions)
            .FirstOrDefaultAsync(r => r.Id == roleId, cancellationToken);

        if (role == null) return false;

        var permission = await _dbContext.Permissions
            .AsTracking()
            .FirstOrDefaultAsync(p => p.Id == permissionId, cancellationToken);

        if (permission == null) return false;

        role.Permissions.Add(permission);
        var rows = await _dbContext.SaveChangesAsync(cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// The permission is looked up in the loaded collection rather than the table. A permission
    /// that exists but is not linked to the role therefore returns false, and removing it from the
    /// collection deletes only the join row.
    /// </summary>
    public async Task<bool> RemovePermissionFromRole(Guid roleId, Guid permissionId, CancellationToken cancellationToken = default)
    {
        var role = await _dbContext.Roles
            .AsTracking()
            .Include(r => r.Permissions)
            .FirstOrDefaultAsync(r => r.Id == roleId, cancellationToken);

        if (role == null) return false;

        var permission = role.Permissions.FirstOrDefault(p => p.Id == permissionId);
        if (permission == null) return false;

        role.Permissions.Remove(permission);
        var rows = await _dbContext.SaveChangesAsync(cancellationToken);
        return rows > 0;
    }

    // RoleBinding Operations
    public async Task<IEnumerable<RoleBinding>> GetRoleBindingsByUserId(string userId, CancellationToken cancellationToken = default)
    {
        // Returns all of the user's bindings, including expired ones, unlike GetUserRoles and
        // GetAllUserPermissions.
        var result = await _dbContext.RoleBindings
            .AsNoTracking()
            .Include(rb => rb.Role)
            .ThenInclude(r => r.Permissions)
            .Where(rb => rb.UserId == userId)
            .ToListAsync(cancellationToken);

        return result;
    }

    /// <summary>
    /// Matches on the user and role pair and returns the first row if more than one exists; expiry
    /// is not checked.
    /// </summary>
    public async Task<RoleBinding?> GetRoleBindingByUserRole(string userId, Guid roleId, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.RoleBindings
            .AsNoTracking()
            .FirstOrDefaultAsync(rb => rb.UserId == userId && rb.RoleId == roleId, cancellationToken);

        return result;
    }

    /// <summary>
    /// Returns true when the binding row was inserted.
    /// </summary>
    public async Task<bool> AddRoleBinding(RoleBinding roleBinding, CancellationToken cancellationToken = default)
    {
        _dbContext.RoleBindings.Add(roleBinding);
        var rows = await _dbContext.SaveChangesAsync(cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// Returns false when no binding had this id.
    /// </summary>
    public async Task<bool> DeleteRoleBinding(Guid id, CancellationToken cancellationToken = default)
    {
        var rows = await _dbContext.RoleBindings
            .Where(rb => rb.Id == id)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// Replaces every binding the user has, expired ones included, with non-expiring bindings to
    /// the given roles. An empty roleIds leaves the user with no bindings.
    /// </summary>
    public async Task ReplaceUserRoleBindings(string userId,
        IEnumerable<Guid> roleIds,
        CancellationToken cancellationToken = default)
    {
        // Checks for cancellation before the execution strategy and the transaction are started.
        cancellationToken.ThrowIfCancellationRequested();

        // Defensively normalize duplicates at the persistence layer as well.
        var roleIdList = roleIds.Distinct().ToList();

        // Use execution strategy to handle retries with transactions
        var strategy = _dbContext.Database.CreateExecutionStrategy();

        // The execution strategy may rerun this whole delegate, so the transaction is opened
        // inside it and each attempt gets a fresh one. roleIdList was built beforehand, so roleIds
        // is enumerated only once; for example, input A, B, A becomes A, B.
        await strategy.ExecuteAsync(async () =>
        {
            // Create transaction
            await using var transaction = await _dbContext.Database.BeginTransactionAsync(cancellationToken);

            // The delete runs inside the transaction, so if the insert or the commit fails, the
            // user's old bindings are restored by the rollback.
            await _dbContext.RoleBindings
                .Where(rb => rb.UserId == userId)
                .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);

            // Select is lazy and is enumerated once by AddRange. CreateVersion7 produces
            // time-ordered ids.
            var toInsert = roleIdList.Select(roleId => new RoleBinding
            {
                Id = Guid.CreateVersion7(),
                UserId = userId,
                RoleId = roleId,
                ExpiresAt = null
            });

            // If SaveChangesAsync throws, the transaction is disposed without a commit, so the
            // delete above is rolled back too.
            _dbContext.RoleBindings.AddRange(toInsert);
            await _dbContext.SaveChangesAsync(cancellationToken);

            // Commit transaction
            await transaction.CommitAsync(cancellationToken);
        });
    }

    // UserPermission Operations
    public async Task<IEnumerable<UserPermission>> GetUserPermissionsByUserId(string userId, CancellationToken cancellationToken = default)
    {
        // Includes expired grants; only GetAllUserPermissions filters direct grants by expiry.
        var result = await _dbContext.UserPermissions
            .AsNoTracking()
            .Include(up => up.Permission)
            .Where(up => up.UserId == userId)
            .ToListAsync(cancellationToken);

        return result;
    }

    /// <summary>
    /// Returns the first grant for the user and permission pair, without checking expiry.
    /// </summary>
    public async Task<UserPermission?> GetUserPermissionByUserPermission(string userId, Guid permissionId, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.UserPermissions
            .AsNoTracking()
            .FirstOrDefaultAsync(up => up.UserId == userId && up.PermissionId == permissionId, cancellationToken);

        return result;
    }

    /// <summary>
    /// Returns true when the grant row was inserted.
    /// </summary>
    public async Task<bool> AddUserPermission(UserPermission userPermission, CancellationToken cancellationToken = default)
    {
        _dbContext.UserPermissions.Add(userPermission);
        var rows = await _dbContext.SaveChangesAsync(cancellationToken);
        return rows > 0;
    }

    /// <summary>
    /// Returns false when no grant had this id.
    /// </summary>
    public async Task<bool> DeleteUserPermission(Guid id, CancellationToken cancellationToken = default)
    {
        var rows = await _dbContext.UserPermissions
            .Where(up => up.Id == id)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return rows > 0;
    }

    // Combined Operations
    public async Task<IEnumerable<String>> GetAllUserPermissions(string userId, CancellationToken cancellationToken = default)
    {
        // Merges permissions from the user's active role bindings with the user's active direct
        // grants, as "Action:Resource" strings. The time is captured once so both queries use the
        // same cutoff.
        var now = DateTime.UtcNow;

        // Get permissions from role bindings
        var rolePermissions = await _dbContext.RoleBindings
            .AsNoTracking()
            .Include(rb => rb.Role)
            .ThenInclude(r => r.Permissions)
            .Where(rb => rb.UserId == userId && (rb.ExpiresAt == null || rb.ExpiresAt > now))
            .SelectMany(rb => rb.Role.Permissions.Select(p => $"{p.Action}:{p.Resource}"))
            .ToListAsync(cancellationToken);

        // Get direct user permissions
        var userPermissions = await _dbContext.UserPermissions
            .AsNoTracking()
            .Include(up => up.Permission)
            .Where(up => up.UserId == userId && (up.ExpiresAt == null || up.ExpiresAt > now))
            .Select(up => $"{up.Permission.Action}:{up.Permission.Resource}")
            .ToListAsync(cancellationToken);

        // Combine and distinct
        var allPermissions = rolePermissions.Concat(userPermissions).Distinct();
        // For example, a role giving read:orders plus direct grants read:orders and write:orders
        // yields read:orders and write:orders. Distinct runs in memory when the caller enumerates
        // the result.
        return allPermissions;
    }

    /// <summary>
    /// Uses the same active-binding filter as GetAllUserPermissions. There is no Distinct, so a
    /// role bound through two active bindings appears twice.
    /// </summary>
    public async Task<List<Role>> GetUserRoles(string userId, CancellationToken cancellationToken = default)
    {
        var now = DateTime.UtcNow;
        var userRoles = await _dbContext.RoleBindings
            .AsNoTracking()
            .Include(rb => rb.Role).ThenInclude(r => r.Permissions)
            .Where(rb => rb.UserId == userId &&
                         (rb.ExpiresAt == null || rb.ExpiresAt > now))
            .Select(rb => rb.Role)
            .ToListAsync(cancellationToken);

        return userRoles;
    }
}
