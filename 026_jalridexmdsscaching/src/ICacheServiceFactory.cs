/*
 * Hands out separate list and hash cache services from one factory.
 */
namespace jalridex.mdss.caching
{
    public interface ICacheServiceFactory
    {
        ICacheListService CreateListService();
        ICacheHashService CreateHashService();
    }
}
