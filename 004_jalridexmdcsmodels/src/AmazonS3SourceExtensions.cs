using System.Text.RegularExpressions;

namespace jalridex.mdcs.models
{
    public static class AmazonS3SourceExtensions
    {
        /// <summary>
        /// Rejects a folder location containing "./" or "/." such as "a/./b" or "a/.hidden".
        /// </summary>
        public static bool IsFolderLocationIllegal(this AmazonS3Source amazonS3Source)
        {
            // A missing FolderLocation is optional and means the bucket's root.
            return Regex.IsMatch(amazonS3Source.FolderLocation ?? string.Empty, @"(\.\/|\/\.)");
        }
    }
}
