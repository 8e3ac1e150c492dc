/*
 * Reads and writes users through IDatabase in the user collection. Lookups by name and e-mail run
 * under the CollationHelper.EnUsInvariantCase collation. Lists and counts of active users share
 * ActiveUsersFilter, so a page and its total count agree. Reads give null/default or empty lists
 * when nothing matches, and Update and Delete give false when the id is unknown.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// Users live in the "users" collection. A user is active once an administrator has given it a
/// role; a registration still waiting for one has the not-activated role.
/// </summary>
public sealed class UserProvider : IUserProvider
{
    /// <summary>
    /// Users whose Role equals this value are left out of every active-user query.
    /// </summary>
    private const UserRole NotActivatedRole = UserRole.None;

    private readonly IDatabase _database;

    public UserProvider(IDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public Task<User> GetById(string userId, CancellationToken cancellationToken = default)
        => _database.GetOneByFilter(Builders<User>.Filter.Eq(o => o.Id, userId), CollectionName.UserCollection, null, cancellationToken);

    /// <summary>
    /// Whether a stored name in another letter case is found depends on the collation
    /// CollationHelper.EnUsInvariantCase supplies; GetByEmail uses the same one.
    /// </summary>
    public Task<User> GetByUserName(string userName, CancellationToken cancellationToken = default)
        => _database.GetOneByFilter(Builders<User>.Filter.Eq(o => o.UserName, userName), CollectionName.UserCollection,
            new FindOptions<User> { Collation = CollationHelper.EnUsInvariantCase }, cancellationToken);

    public Task<User> GetByEmail(string emailAddress, CancellationToken cancellationToken = default)
        => _database.GetOneByFilter(Builders<User>.Filter.Eq(o => o.Email, emailAddress), CollectionName.UserCollection,
            new FindOptions<User> { Collation = CollationHelper.EnUsInvariantCase }, cancellationToken);

    /// <summary>
    /// Sorted by UserName, so successive startIndex values walk one stable order; CountActiveUsers
    /// with the same searchTerm gives the total.
    /// </summary>
    public Task<IEnumerable<User>> GetAllActivePagedBySearchTerm(int startIndex, int count, string searchTerm = "", CancellationToken cancellationToken = default)
        => _database.GetAllPagedByFilterAndSort(ActiveUsersFilter(searchTerm), Builders<User>.Sort.Ascending(o => o.UserName),
            startIndex, count, CollectionName.UserCollection, cancellationToken);

    /// <summary>
    /// A null term means every user whose role differs from the not-activated role is returned.
    /// </summary>
    public Task<IEnumerable<User>> GetAllActiveUsers(CancellationToken cancellationToken = default)
        => _database.GetAllByFilter(ActiveUsersFilter(null), CollectionName.UserCollection, cancellationToken);

    /// <summary>
    /// Exact role match; passing UserRole.None lists registrations still waiting for a role.
    /// </summary>
    public Task<IEnumerable<User>> GetAllWithRole(UserRole userRole, CancellationToken cancellationToken = default)
        => _database.GetAllByFilter(Builders<User>.Filter.Eq(o => o.Role, userRole), CollectionName.UserCollection, cancellationToken);

    public Task<bool> Any(CancellationToken cancellationToken = default) => _database.Any<User>(CollectionName.UserCollection, cancellationToken);

    public Task<bool> Add(User user, CancellationToken cancellationToken = default) => _database.InsertOne(user, CollectionName.UserCollection, cancellationToken);

    public Task<bool> Update(string id, UpdateDefinition<User> updateDefinition, CancellationToken cancellationToken = default)
        => _database.UpdateOne(id, updateDefinition, CollectionName.UserCollection, cancellationToken);

    public Task<long> CountActiveUsers(string searchTerm = "", CancellationToken cancellationToken = default)
        => _database.CountByFilter(ActiveUsersFilter(searchTerm), CollectionName.UserCollection, cancellationToken);

    /// <summary>
    /// Goes through the id-based DeleteOne, so the result is true only when exactly one user was
    /// removed.
    /// </summary>
    public Task<bool> Delete(string userId, CancellationToken cancellationToken = default)
        => _database.DeleteOne<User>(userId, CollectionName.UserCollection, cancellationToken);

    /// <summary>
    /// The search term matches literally and case-insensitively anywhere in the user name, full
    /// name or e-mail; an empty term matches every active user.
    /// </summary>
    private static FilterDefinition<User> ActiveUsersFilter(string? searchTerm)
    {
        // Ne also matches documents that have no Role field at all.
        var active = Builders<User>.Filter.Ne(o => o.Role, NotActivatedRole);
        // Blank or whitespace-only terms count as no term. Other terms are used untrimmed, so "
        // ann" must appear with its leading space.
        if (string.IsNullOrWhiteSpace(searchTerm))
            return active;
        // Regex.Escape turns metacharacters into literals: "a.b" becomes "a\.b", so the dot
        // matches only a dot.
        var regex = new BsonRegularExpression(Regex.Escape(searchTerm), DatabaseFilterOptions.CaseInsensitive);
        return Builders<User>.Filter.And(active, Builders<User>.Filter.Or(
            Builders<User>.Filter.Regex(o => o.UserName, regex),
            Builders<User>.Filter.Regex(o => o.FullName, regex),
            Builders<User>.Filter.Regex(o => o.Email, regex)));
    }
}
