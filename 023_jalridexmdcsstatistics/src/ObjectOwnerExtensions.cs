/*
 * Picks a display string for an object owner, preferring email, then full name, then user name,
 * then user id.
 */
namespace jalridex.mdcs.statistics;

internal static class ObjectOwnerExtensions
{
    internal static string GetNiceName(this ObjectOwner objectOwner)
    {
        if (!string.IsNullOrWhiteSpace(objectOwner.EmailAddress))
        {
            return objectOwner.EmailAddress;
        }

        if (!string.IsNullOrWhiteSpace(objectOwner.FullName))
        {
            return objectOwner.FullName;
        }

        if (string.IsNullOrWhiteSpace(objectOwner.UserName))
        {
            // Reached only when email, full name and user name are all blank; the id is returned
            // even if it is null.
            return objectOwner.UserId!;
        }

        return objectOwner.UserName;
    }
}
