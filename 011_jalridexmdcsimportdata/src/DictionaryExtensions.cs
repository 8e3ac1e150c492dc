/*
 * Builds a new dictionary mapping each value back to its key; duplicate values throw.
 */
namespace jalridex.mdcs.import.data;

internal static class DictionaryExtensions
{
    public static IDictionary<string, string> SwitchKeyWithValue(this IDictionary<string, string> dictionary) =>
        dictionary.ToDictionary(x => x.Value, x => x.Key);
}
