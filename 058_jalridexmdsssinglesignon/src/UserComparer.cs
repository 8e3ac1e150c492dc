/*
 * Compares users on user name, full name, email and role only, ignoring Id; this decides whether a
 * stored SSO user needs updating.
 */
using jalridex.mdcs.models;

namespace jalridex.mdss.singlesignon;

internal sealed class UserComparer : IEqualityComparer<User>
{
    public bool Equals(User x, User y)
    {
        // Two nulls are also unequal.
        if (x == null || y == null)
            return false;

        return string.Equals(x.UserName, y.UserName) && string.Equals(x.FullName, y.FullName) && string.Equals(x.Email, y.Email) && x.Role == y.Role;
    }

    public int GetHashCode(User obj)
    {
        return HashCode.Combine(obj.UserName, obj.FullName, obj.Email, (int)obj.Role);
    }
}
