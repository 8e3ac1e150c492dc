/*
 * Compares CorePool values either by Id alone (ById) or by Id and Name together (every other
 * strategy value), both ordinally. GetHashCode hashes exactly the fields that the strategy
 * compares.
 */
namespace jalridex.mdcs.models;

public sealed class CorePoolEqualityComparer : IEqualityComparer<CorePool>
{
    private readonly CorePoolEqualityStrategy _strategy;

    /// <summary>
    /// There is no default strategy, so every caller must choose one.
    /// </summary>
    public CorePoolEqualityComparer(CorePoolEqualityStrategy strategy)
    {
        _strategy = strategy;
    }

    public bool Equals(CorePool? x, CorePool? y)
    {
        // Edge cases
        if (x == null && y == null)
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }

        var areEquals = _strategy switch
        {
            CorePoolEqualityStrategy.ById => EqualsById(x, y),
            _ => EqualsByAllFields(x, y)
        };
        return areEquals;
    }

    private static bool EqualsById(CorePool x, CorePool y)
    {
        return string.Equals(x.Id, y.Id, StringComparison.Ordinal);
    }

    private static bool EqualsByAllFields(CorePool x, CorePool y)
    {
        return string.Equals(x.Id, y.Id, StringComparison.Ordinal)
            && string.Equals(x.Name, y.Name, StringComparison.Ordinal);
    }

    /// <summary>
    /// obj is used without a null check. HashCode.Combine results vary between process runs, so
    /// these hashes must not be persisted.
    /// </summary>
    public int GetHashCode(CorePool obj)
    {
        var hashCode = _strategy switch
        {
            CorePoolEqualityStrategy.ById => HashCode.Combine(obj.Id),
            _ => HashCode.Combine(obj.Id, obj.Name)
        };
        return hashCode;
    }
}
