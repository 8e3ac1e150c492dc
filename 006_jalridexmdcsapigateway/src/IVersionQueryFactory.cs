/*
 * Declares a factory for the query that yields the build version DTO.
 */
namespace jalridex.mdcs.api.gateway
{
  public interface IVersionQueryFactory
  {
    IGetBuildVersionDtoQuery GetBuildVersionDtoQuery();
  }
}
