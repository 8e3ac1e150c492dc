namespace jalridex.mdss.identity.service;

/// <summary>
/// Compares only the fields SSO sets: user name, full name, e-mail and role (of the identity service's UserDto;
/// the single sign-on library's comparer compares the older User model).
/// </summary>
internal sealed class UserComparer : IEqualityComparer<UserDto>
{
    public bool Equals(UserDto? x, UserDto? y)
    {
        if (x == null || y == null)
            return false;

        return string.Equals(x.UserName, y.UserName) && string.Equals(x.FullName, y.FullName) && string.Equals(x.Email, y.Email) && x.Role == y.Role;
    }

    public int GetHashCode(UserDto obj) => HashCode.Combine(obj.UserName, obj.FullName, obj.Email, obj.Role);
}
