/*
 * Merges the 2.1.3 storage, storage source and credential name maps into one dictionary for
 * lookups by key.
 */
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdcs.import.data
{
    internal static class LegacyAssemblyFullyQualifiedNames213To214
    {
        /// <summary>
        /// ToDictionary throws if a key repeats across the maps, failing type initialization.
        /// </summary>
        internal static readonly IDictionary<string, string> V213LegacyAssemblyFullyQualifiedNameDictionary =
            new Dictionary<string, string>()
                .Concat(StoragesAssemblies.V213StoragesDictionary)
                .Concat(StoragesSourcesAssemblies.V213StoragesSourcesDictionary)
                .Concat(StorageCredentialsAssemblies.V213StoragesCredentialsDictionary)
                .ToDictionary(o => o.Key, o => o.Value);
    }
}
