/*
 * Holds authorization policy names as constants.
 */
namespace jalridex.mdcs.api.gateway
{
  internal static class Policy
  {
    /// <summary>
    /// Through nameof, each string equals its own field name, for example "HasReadOnlyPrivileges".
    /// </summary>
    public const string HasAdministrativePrivileges = nameof(HasAdministrativePrivileges);

    public const string HasServicePrivileges = nameof(HasServicePrivileges);

    public const string HasReadOnlyPrivileges = nameof(HasReadOnlyPrivileges);
  }
}
