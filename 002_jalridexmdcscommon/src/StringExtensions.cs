namespace jalridex.mdcs.common;

public static class StringExtensions
{
    /// <summary>
    /// True when all the values are the same text (ordinal); nulls equal only each other.
    /// </summary>
    public static bool Equals(params string?[] values) =>
        values.All(value => string.Equals(value, values[0], StringComparison.Ordinal));
}
