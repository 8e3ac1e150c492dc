/*
 * Returns true only when the sequence is non-null and yields at least one element; Any stops at
 * the first one.
 */
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdss.workflowmanager.service
{
    internal static class EnumerableExtensions
    {
        internal static bool AnyAndNotNull<T>(this IEnumerable<T> source) => source != null && source.Any();
    }
}
