using System.Collections.Generic;
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// A set of commands specific to the management of users
/// </summary>
public interface IUserProvider
{
    /// <summary>
    /// Get user by user id
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A user or null</returns>
    Task<User> GetById(string userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get user by user unique username
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A user or null</returns>
    Task<User> GetByUserName(string userName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get user by user unique email address
    /// </summary>
    /// <param name="emailAddress"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A user or null</returns>
    Task<User> GetByEmail(string emailAddress, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get users by page
    /// </summary>
    /// <param name="startIndex"></param>
    /// <param name="count"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>A list of users</returns>
    Task<IEnumerable<User>> GetAllActivePagedBySearchTerm(int startIndex, int count, string searchTerm = "", CancellationToken cancellationToken = default);

    /// <summary>
    /// Get all active users
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>A list of users</returns>
    Task<IEnumerable<User>> GetAllActiveUsers(CancellationToken cancellationToken = default);

    /// <summary>
    /// Provide all users with a certain role
    /// </summary>
    /// <param name="userRole"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<IEnumerable<User>> GetAllWithRole(UserRole userRole, CancellationToken cancellationToken = default);

    /// <summary>
    /// Provide information if any user exists
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>true if any user exists, false otherwise</returns>
    Task<bool> Any(CancellationToken cancellationToken = default);

    /// <summary>
    /// Add user
    /// </summary>
    /// <param name="user"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>true if added successfully, false otherwise</returns>
    Task<bool> Add(User user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Update user
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>true if updated successfully, false otherwise</returns>
    Task<bool> Update(string id, UpdateDefinition<User> updateDefinition, CancellationToken cancellationToken = default);

    /// <summary>
    /// Count all active users
    /// </summary>
    /// <param name="searchTerm"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<long> CountActiveUsers(string searchTerm="", CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete user by user id
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>true if deleted successfully, false otherwise</returns>
    Task<bool> Delete(string userId, CancellationToken cancellationToken = default);
}
