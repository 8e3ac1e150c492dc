/*
 * Checks a path by throwing when it is protected and returning normally otherwise.
 */
namespace jalridex.mdcs.common;

public interface IProtectedPathChecker
{
    void ThrowIfProtected(string path);
}
