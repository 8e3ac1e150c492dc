/*
 * Converts Box users into storage users and tests them against a name filter or an activity rule.
 */
using System.Collections.Generic;
using System.Linq;
using Box.V2.Models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.box
{
    public static class BoxUserExtensions
    {
        internal static IEnumerable<StorageUser> ToStorageUserList(this IEnumerable<BoxUser> boxUsersCollection)
        {
            // This is a deferred LINQ projection, and Login fills both UserName and Email.
            return boxUsersCollection.Select(user => new StorageUser
            {
                Id = user.Id,
                FullName = user.Name,
                UserName = user.Login,
                Email = user.Login
            });
        }

        internal static bool UserNameStartsWithFilter(this BoxUser serviceUser, string filter)
        {
            // A case-insensitive prefix test on display name or login: filter ab matches the name
            // Abby or the login abc.
            return serviceUser.Name.StartsWith(filter, System.StringComparison.OrdinalIgnoreCase) ||
                   serviceUser.Login.StartsWith(filter, System.StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsUserActiveAndHasFiles(this BoxUser boxUser)
        {
            // Requires used space above zero and a status exactly equal to active.
            return boxUser.SpaceUsed > 0 && string.Equals(boxUser.Status, "active");
        }
    }
}
