namespace jalridex.mdcs.models;

/// <summary>
/// Ways to match core pools; matching by id is the only strategy.
/// </summary>
public enum CorePoolEqualityStrategy
{
    ById
}
