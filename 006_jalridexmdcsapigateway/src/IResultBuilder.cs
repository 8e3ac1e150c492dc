/*
 * Maps a T1 result to a T; T is covariant and T1 contravariant.
 */
namespace jalridex.mdcs.api.gateway
{
    public interface IResultBuilder<out T, in T1>
    {
        T GetResult(T1 result);
    }
}
