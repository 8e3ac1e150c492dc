/*
 * Contract for a set of string keys: add if absent, test membership, and count.
 */
namespace jalridex.mdcs.common;

public interface ICacheDictionary
{
    int Count { get; }
    bool TryAdd(string key);
    bool ContainsKey(string key);
}
