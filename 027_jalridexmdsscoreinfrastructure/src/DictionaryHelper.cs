/*
 * Compares two string dictionaries by content, treating two nulls as equal and one null as
 * different.
 */
namespace jalridex.mdss.core.infrastructure;

public static class DictionaryHelper
{
    public static bool DictionariesAreEqual(IDictionary<string, string>? dict1, IDictionary<string, string>? dict2)
    {
        if (dict1 == null || dict2 == null)
        {
            return Equals(dict1, dict2);
        }

        if (dict1.Count != dict2.Count)
        {
            return false;
        }

        var comparer = EqualityComparer<string>.Default;

        // Equal counts plus every key of dict1 found in dict2 with an ordinal-equal value prove
        // equality; for example {a:1} against {a:2} fails on the value. The key lookup uses
        // dict2's own comparer.
        return dict1.All(kv => dict2.TryGetValue(kv.Key, out var value) && comparer.Equals(kv.Value, value));
    }
}
