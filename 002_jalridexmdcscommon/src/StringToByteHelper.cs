namespace jalridex.mdcs.common;

public static class StringToByteHelper
{
    /// <summary>
    /// Number of decimals after the comma (string format comes after that).
    /// </summary>
    private const int NumberOfDecimals = 2;
    private static readonly string[] Sizes = ["Bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"];

    /// <summary>
    /// Formats a size in bytes as a human-readable string.
    /// </summary>
    /// <param name="bytes">The size in bytes.</param>
    public static string CalculateSize(long bytes)
    {
        // Zero is handled on its own because Log(0) is negative infinity.
        if (bytes == 0)
        {
            return $"{0} {Sizes[0]}";
        }

        // The unit step is 1024, e.g. 1536 bytes gives index 1 and "1.5 KB"; negative input gives
        // NaN.
        var sizeIndex = (int) Math.Floor(Math.Log(bytes) / Math.Log(1024));

        var size = Math.Round(bytes / Math.Pow(1024, sizeIndex),
            NumberOfDecimals);
        return $"{size} {Sizes[sizeIndex]}";
    }
}
