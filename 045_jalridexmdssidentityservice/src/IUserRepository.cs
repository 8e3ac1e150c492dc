/*
 * Declares user persistence. Lookups by id, user name, email and SSO id each return a nullable
 * User, and user name and email also have Local variants. It also lists users by role, checks
 * whether any user exists, adds, deletes, replaces an id and updates fields. Filtered paging
 * returns the page together with the total count.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

internal interface IUserRepository
{
    Task<User?> GetById(string userId, CancellationToken cancellationToken = default);
    Task<User?> GetByUserName(string userName, CancellationToken cancellationToken = default);
    Task<User?> GetLocalByUserName(string userName, CancellationToken cancellationToken = default);
    Task<User?> GetByEmail(string emailAddress, CancellationToken cancellationToken = default);
    Task<User?> GetLocalByEmail(string emailAddress, CancellationToken cancellationToken = default);
    Task<IEnumerable<User>> GetAllWithRole(UserRole userRole, CancellationToken cancellationToken = default);
    Task<User?> GetBySsoId(string ssoUserId, CancellationToken cancellationToken = default);
    Task<bool> Any(CancellationToken cancellationToken = default);
    Task<bool> Add(User user, CancellationToken cancellationToken = default);
    /// <summary>
    /// updateDefinition is an EF Core SetPropertyCalls expression, the shape ExecuteUpdate takes,
    /// so a caller names only the properties to set.
    /// </summary>
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<User>, SetPropertyCalls<User>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> ReplaceId(string existingId, string newId, CancellationToken cancellationToken = default);
    Task<bool> Delete(string userId, CancellationToken cancellationToken = default);
    Task<(IEnumerable<User> Users, int TotalCount)> GetFilteredUsersAsync(
        GetUsersQueryRequest request,
        CancellationToken cancellationToken = default);
}
