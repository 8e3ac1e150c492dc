/*
 * Resolves a User from a current user id, asynchronously.
 */
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IAuditorHelper
    {
        Task<User> GetCurrentUser(string currentUserId);
    }
}
