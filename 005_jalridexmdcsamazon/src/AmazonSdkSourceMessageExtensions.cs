using System.Text.RegularExpressions;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Summary:
///     Creates an extension method.
/// </summary>
public static class AmazonSdkSourceMessageExtensions
{
    /// <summary>
    /// Verify folder location is illegal
    /// </summary>
    /// <param name="source">Check source</param>
    public static bool IsFolderLocationIllegal(this AmazonSdkSourceMessage source)
    {
        // Flags any "./" or "/." sequence in the folder location. The 100 ms timeout makes a slow
        // match throw RegexMatchTimeoutException rather than hang.
        return Regex.IsMatch(source.FolderLocation ?? string.Empty, @"(\.\/|\/\.)", RegexOptions.None,
            TimeSpan.FromMilliseconds(100));
    }

    /// <summary>
    /// Get Storage Location
    /// </summary>
    public static string GetStorageLocation(this AmazonSdkSourceMessage source) => source.FolderLocation;
}
