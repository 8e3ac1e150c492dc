/*
 * Extracts a message from exception text by taking the part between the first colon and the first
 * newline, and returns empty text when that pattern is not found.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.api.gateway
{
    internal static class ExceptionParser
    {
        private const int NotFound = -1;

        internal static string GetExceptionMessage(string exceptionString)
        {
            if (exceptionString.IsNullOrWhiteSpace())
            {
                return string.Empty;
            }
            // Despite the variable names, IndexOf finds the first colon and the first newline, not
            // the last.
            var indexOfLastColon = exceptionString.IndexOf(":", System.StringComparison.Ordinal);
            var indexOfLastNewLine = exceptionString.IndexOf("\n", System.StringComparison.Ordinal);

            if (indexOfLastColon == NotFound)
            {
                return string.Empty;
            }
            if (indexOfLastNewLine == NotFound)
            {
                // If there is a colon but no newline, the whole text is returned trimmed,
                // including the part before the colon.
                return exceptionString.Trim();
            }
            if (indexOfLastNewLine >= indexOfLastColon)
            {
                // For example, in "Error: disk full\nat X" the colon is at index 5 and the newline
                // at 16, so 11 characters from index 6 give " disk full\n", which trims to "disk
                // full".
                return exceptionString.Substring(indexOfLastColon + 1, indexOfLastNewLine - indexOfLastColon).Trim();
            }
            // A newline that comes before the first colon gives empty text.
            return string.Empty;
        }
    }
}
