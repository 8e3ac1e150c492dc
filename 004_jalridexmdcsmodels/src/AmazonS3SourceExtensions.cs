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
            // Throws if FolderLocation is null, because Regex.IsMatch does not accept a null
            // input.
            return Regex.IsMatch(amazonS3Source.FolderLocation, @"(\.\/|\/\.)");
        }
    }
}
