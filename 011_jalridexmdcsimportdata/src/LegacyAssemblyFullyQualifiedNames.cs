/*
 * Builds the type-name dictionaries used by the import config upgrades. Each one joins a storage,
 * a source and a credential mapping into a single flat lookup. In each upgrade step, the older
 * version's dictionary is applied to the JSON before deserializing, and the newer version's
 * dictionary, built from the Reverse mappings, is applied after serializing. ToDictionary throws
 * if a key appears in more than one of the three parts, which would fail the class's static
 * initialization.
 */
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    internal static class LegacyAssemblyFullyQualifiedNames210To211
    {   
        #region v2.1.0

        /// <summary>
        /// The empty dictionary only seeds the Concat chain. Sources and credentials use the 2.1.3
        /// mappings in every dictionary here.
        /// </summary>
        internal static readonly IDictionary<string, string>
            V210LegacyAssemblyFullyQualifiedNameDictionary = new Dictionary<string, string>()
                .Concat(StoragesAssemblies.V210StoragesDictionary)
                .Concat(StoragesSourcesAssemblies.V213StoragesSourcesDictionary)
                .Concat(StorageCredentialsAssemblies.V213StoragesCredentialsDictionary)
                .ToDictionary(o => o.Key, o => o.Value);

        #endregion


        #region v2.1.1

        internal static readonly IDictionary<string, string>
            V211LegacyAssemblyFullyQualifiedNameDictionary = new Dictionary<string, string>()
                .Concat(StoragesSourcesAssemblies.V213StoragesSourcesDictionaryReverse)
                .Concat(StoragesAssemblies.V211StoragesDictionaryReverse)
                .Concat(StorageCredentialsAssemblies.V213StoragesCredentialsDictionaryReverse)
                .ToDictionary(o => o.Key, o => o.Value);

        #endregion
    }
    
    internal static class LegacyAssemblyFullyQualifiedNames211To212
    {
        #region v2.1.1

        /// <summary>
        /// Passed to GetConfigObject before the 2.1.1 JSON is deserialized.
        /// </summary>
        internal static readonly IDictionary<string, string>
            V211LegacyAssemblyFullyQualifiedNameDictionary = new Dictionary<string, string>()
                .Concat(StoragesSourcesAssemblies.V213StoragesSourcesDictionary)
                .Concat(StoragesAssemblies.V211StoragesDictionary)
                .Concat(StorageCredentialsAssemblies.V213StoragesCredentialsDictionary)
                .ToDictionary(o => o.Key, o => o.Value);

        #endregion
        
        #region v2.1.2
        
        /// <summary>
        /// Passed to GetConfigObject for the serialized 2.1.2 settings. Only its storage part
        /// differs from the reverse dictionary used for the 2.1.1 step above.
        /// </summary>
        internal static readonly IDictionary<string, string>
            V212LegacyAssemblyFullyQualifiedNameDictionary = new Dictionary<string, string>()
                .Concat(StoragesSourcesAssemblies.V213StoragesSourcesDictionaryReverse)
                .Concat(StoragesAssemblies.V212StoragesDictionaryReverse)
                .Concat(StorageCredentialsAssemblies.V213StoragesCredentialsDictionaryReverse)
                .ToDictionary(o => o.Key, o => o.Value);
        
        #endregion
    }
}
