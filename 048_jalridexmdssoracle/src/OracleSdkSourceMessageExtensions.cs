/*
 * Extension helpers on OracleSdkSourceMessage: one flags folder locations with relative path
 * segments, the other returns FolderLocation unchanged as the storage location.
 */
using System.Text.RegularExpressions;

namespace jalridex.mdss.oracle;

public static class OracleSdkSourceMessageExtensions
{
    public static bool IsFolderLocationIllegal(this OracleSdkSourceMessage source)
    {
        // Null counts as empty and so is legal; matches "./" or "/." anywhere, e.g. "a/../b", and
        // throws RegexMatchTimeoutException after 100 ms.
        var contentIds = Regex.IsMatch(source.FolderLocation ?? "",
            @"(\.\/|\/\.)",
            RegexOptions.None,
            TimeSpan.FromMilliseconds(100));
        return contentIds;
    }

    public static string GetStorageLocation(this OracleSdkSourceMessage source)
    {
        return source.FolderLocation;
    }
}
