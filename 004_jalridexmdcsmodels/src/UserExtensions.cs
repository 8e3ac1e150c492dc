/*
 * User helpers: a role of None marks a new user, and a null full name leaves only the
 * parenthesized user name.
 */
namespace jalridex.mdcs.models
{
	public static class UserExtensions
	{
		internal static string GetNiceName(this User user)
		{
			return user.FullName + " (" + user.UserName + ")";
		}
		public static bool IsNewUser(this User user)
		{
			return user.Role == UserRole.None;
		}
	}
}
