/*
 * Reads and writes user rows through the shared identity DbContext. Lookups and listings use
 * no-tracking queries, and writes go through SaveChanges or bulk set-based calls. Single-user
 * lookups filter on one column and return null when nothing matches. When several rows match, they
 * return the one with the greatest Id. Update and Delete hand the tenant provider to bulk
 * extension methods. ReplaceId runs GetById, Update, a raw SQL rewrite of audit columns and Delete
 * inside one transaction under the context's execution strategy, and GetFilteredUsersAsync
 * filters, counts, orders and then pages one query.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.core.infrastructure;
using Serilog;
using Npgsql;
using jalridex.mdcs.common;
namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class UserRepository : IUserRepository
{
    #region Dependency injection and constructor
    private IdentityDbContext _dbContext;
    private readonly ITenantProvider _tenantProvider;
    /// <summary>
    /// Page size used by GetFilteredUsersAsync when the request gives no Count.
    /// </summary>
    private const int DefaultPageSize = 10;
    private const int DefaultStartIndex = 0;

    public UserRepository(IdentityDbContext dbContext, ITenantProvider tenantProvider)
    {
        _dbContext = dbContext;
        _tenantProvider = tenantProvider;
    }

    #endregion Dependency injection and constructor

    /// <inheritdoc />
    public async Task<User?> GetById(string userId, CancellationToken cancellationToken = default)
    {
        // Ordering by Id descending before FirstOrDefault makes the pick deterministic, because
        // the greatest Id wins if several rows match. The entity comes back detached, and
        // ReplaceId uses this result only as an existence check.
        var user = await _dbContext.Users
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(e => Equals(e.Id, userId), cancellationToken);

        return user;
    }

    /// <inheritdoc />
    public async Task<User?> GetByUserName(string userName, CancellationToken cancellationToken = default)
    {
        var user = await _dbContext.Users
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
           .FirstOrDefaultAsync(e => Equals(e.UserName, userName), cancellationToken);

        return user;
    }

    /// <inheritdoc />
    public async Task<User?> GetLocalByUserName(string userName, CancellationToken cancellationToken = default)
    {
        // Only rows with no SsoUserId count as local, so a row that matches the name but is linked
        // to SSO yields null.
        var user = await _dbContext.Users
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
           .FirstOrDefaultAsync(e => Equals(e.UserName, userName) && e.SsoUserId == null, cancellationToken);

        return user;
    }

    /// <inheritdoc />
    public async Task<User?> GetByEmail(string emailAddress, CancellationToken cancellationToken = default)
    {
        var user = await _dbContext.Users
          .AsNoTracking()
          .OrderByDescending(o => o.Id)
          .FirstOrDefaultAsync(e => Equals(e.Email, emailAddress), cancellationToken);

        return user;
    }

    /// <inheritdoc />
    public async Task<User?> GetLocalByEmail(string emailAddress, CancellationToken cancellationToken = default)
    {
        // Same local-only rule as GetLocalByUserName, keyed on Email instead of UserName.
        var user = await _dbContext.Users
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
           .FirstOrDefaultAsync(e => Equals(e.Email, emailAddress) && e.SsoUserId == null, cancellationToken);

        return user;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<User>> GetAllWithRole(UserRole userRole, CancellationToken cancellationToken = default)
    {
        // Returns an empty list, not null, when no user has the role.
        var users = await _dbContext.Users
            .AsNoTracking()
            .Where(e => e.Role == userRole)
            .ToListAsync(cancellationToken);

        return users;
    }

    /// <inheritdoc />
    public async Task<User?> GetBySsoId(string ssoUserId, CancellationToken cancellationToken = default)
    {
        var user = await _dbContext.Users
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
           .FirstOrDefaultAsync(e => Equals(e.SsoUserId, ssoUserId), cancellationToken);

        return user;
    }

    /// <inheritdoc />
    public async Task<bool> Any(CancellationToken cancellationToken = default)
    {
        var anyRowExist = await _dbContext.Users.AsNoTracking().AnyAsync(cancellationToken);
        return anyRowExist;
    }

    /// <inheritdoc />
    public async Task<bool> Add(User user, CancellationToken cancellationToken = default)
    {
        _dbContext.Users.Add(user);

        // True once SaveChanges reports at least one written row.
        var rowsAffected = await _dbContext.SaveChangesAsync(cancellationToken);
        return rowsAffected > 0;
    }

    /// <inheritdoc />
    public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        // The setter expression is applied to the row with this id through the bulk update
        // extension, which also receives the tenant provider. False means no row had that id.
        var rowsAffected = await _dbContext.Users
            .Where(u => u.Id == id)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        return rowsAffected > 0;
    }

    /// <inheritdoc />
    public async Task<bool> ReplaceId(string existingId, string newId, CancellationToken cancellationToken = default)
    {
        try
        {
            // When retries are enabled, EF Core requires a user-started transaction to run inside
            // the execution strategy. On a transient failure the whole lambda, transaction
            // included, may run again.
            var executionStrategy = _dbContext.Database.CreateExecutionStrategy();
            return await executionStrategy.ExecuteAsync(async () =>
            {
                await using var transaction = await _dbContext.Database.BeginTransactionAsync(cancellationToken);

                var existingUser = await GetById(existingId, cancellationToken);
                if (existingUser == null)
                {
                    // Nothing to replace, so the transaction is disposed without a commit.
                    return false;
                }

                // When the new id has no row yet, the existing row is renamed to the new id. The
                // later delete of existingId then finds nothing to remove.
                var replacementUser = await GetById(newId, cancellationToken);
                if (replacementUser == null)
                {
                    // For example, with existingId "a" and newId "b" and no "b" row, row "a"
                    // becomes "b". If "b" already exists, row "a" is left for the delete below.
                    await Update(existingId, setters => setters.SetProperty(user => user.Id, _ => newId), cancellationToken);
                }

                // Doubled braces leave {0} and {1} in the text, and ExecuteSqlRawAsync binds them
                // as parameters to newId and existingId. Table names are interpolated straight
                // into the SQL. Each statement moves audit references in users and tenants from
                // the old id to the new one.
                var dependentTableQuery = $@"
UPDATE {Tables.UsersTable} SET ""DeletedBy"" = {{0}} WHERE ""DeletedBy"" = {{1}};
UPDATE {Tables.UsersTable} SET ""InsertedBy"" = {{0}} WHERE ""InsertedBy"" = {{1}};
UPDATE {Tables.UsersTable} SET ""UpdatedBy"" = {{0}} WHERE ""UpdatedBy"" = {{1}};
UPDATE {Tables.TenantsTable} SET ""DeletedBy"" = {{0}} WHERE ""DeletedBy"" = {{1}};
UPDATE {Tables.TenantsTable} SET ""InsertedBy"" = {{0}} WHERE ""InsertedBy"" = {{1}};
UPDATE {Tables.TenantsTable} SET ""UpdatedBy"" = {{0}} WHERE ""UpdatedBy"" = {{1}};";

                await _dbContext.Database.ExecuteSqlRawAsync(dependentTableQuery, [newId, existingId], cancellationToken);

                // Deleting the row for existingId must come after the audit columns are rewritten,
                // inside the same transaction.
                await Delete(existingId, cancellationToken);

                // Reached only when every step succeeded. An exception skips the commit, and the
                // transaction is rolled back when it is disposed.
                await transaction.CommitAsync(cancellationToken);
                return true;
            });
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown inside the execution strategy, is logged and
            // reported as false rather than rethrown.
            Log.Error(ex, "Failed to replace user ID {ExistingId} with {NewId}.", existingId, newId);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<bool> Delete(string userId, CancellationToken cancellationToken = default)
    {
        // Uses the tenant-aware bulk delete extension and returns true when at least one row was
        // affected.
        var rowsAffected = await _dbContext.Users
            .Where(b => b.Id == userId)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return rowsAffected > 0;
    }

    public async Task<(IEnumerable<User> Users, int TotalCount)> GetFilteredUsersAsync(
    GetUsersQueryRequest request,
    CancellationToken cancellationToken = default)
    {
        IQueryable<User> query = _dbContext.Users.AsNoTracking().AsQueryable();

        // A null or empty Roles list applies no role filter; otherwise Contains becomes a
        // set-membership test on Role.
        if (request.Roles != null && request.Roles.Count > 0)
        {
            query = query.Where(user => request.Roles.Contains(user.Role));
        }

        if (!string.IsNullOrWhiteSpace(request.SearchTerm))
        {
            // ILIKE gives a case-insensitive substring match on the trimmed term. For example, "
            // ann " becomes "%ann%" and matches "Joanna".
            query = query.Where(user => EF.Functions.ILike(user.FullName, string.Format("%{0}%", request.SearchTerm.Trim())));
        }

        // Counted before ordering and paging, so TotalCount covers every filtered row, not just
        // the returned page.
        var totalCount = await query.CountAsync(cancellationToken);

        // Apply sorting
        query = (request.OrderType == OrderType.Descending)
            ? ApplyOrderingDescending(query, request)
            : ApplyOrderingAscending(query, request);


        // Null values fall back to 0 and DefaultPageSize (10). For example, StartIndex 20 with
        // Count 10 returns the 21st to 30th ordered rows.
        var startIndex = request.StartIndex ?? 0;
        var count = request.Count ?? DefaultPageSize;

        var users = await query
            .Skip(startIndex)
            .Take(count)
            .ToListAsync(cancellationToken);

        return (users, totalCount);
    }



    /// <summary>
    /// Any OrderBy value not listed here sorts by Id.
    /// </summary>
    private static IQueryable<User> ApplyOrderingAscending(IQueryable<User> query, GetUsersQueryRequest request)
    {
        return request.OrderBy switch
        {
            OrderBy.Email => query.OrderBy(o => o.Email),
            OrderBy.FullName => query.OrderBy(o => o.FullName),
            OrderBy.Role => query.OrderBy(o => o.Role),
            OrderBy.Username => query.OrderBy(o => o.UserName),
            _ => query.OrderBy(o => o.Id)
        };
    }

    /// <summary>
    /// Mirrors ApplyOrderingAscending in descending order, and unlisted values fall back to Id.
    /// </summary>
    private static IQueryable<User> ApplyOrderingDescending(IQueryable<User> query, GetUsersQueryRequest request)
    {
        return request.OrderBy switch
        {
            OrderBy.Email => query.OrderByDescending(o => o.Email),
            OrderBy.FullName => query.OrderByDescending(o => o.FullName),
            OrderBy.Role => query.OrderByDescending(o => o.Role),
            OrderBy.Username => query.OrderByDescending(o => o.UserName),
            _ => query.OrderByDescending(o => o.Id)
        };
    }
}
