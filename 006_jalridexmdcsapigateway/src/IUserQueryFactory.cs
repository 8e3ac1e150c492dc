/*
 * Declares a factory that creates a parameterless query for getting a user.
 */
namespace jalridex.mdcs.api.gateway
{
  public interface IUserQueryFactory
  {
    IGetUserQuery CreateGetUserQuery();
  }
}
