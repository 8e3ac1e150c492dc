/*
 * Holds the two type-name maps that GetConfigObject applies. The V212 map turns names found in an
 * incoming config into the Legacy212 classes, plus the shared 213 source and credential classes,
 * so deserialization can bind them. The V213 map turns the names of the serialized legacy classes
 * back. Each map merges several dictionaries with ToDictionary, which throws on a repeated key, so
 * a duplicate across the merged sources makes the static initialization of this class fail.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace jalridex.mdcs.import.data
{
    internal static class LegacyAssemblyFullyQualifiedNames212To213
    {
        private const string SmtpAssemblyFullyQualifiedName =
            "jalridex.mdcs.models.Smtp, jalridex.mdcs.models";

        internal static readonly IDictionary<string, string> V212LegacyAssemblyFullyQualifiedNameDictionary =
            new Dictionary<string, string>
            {
                {
                    SmtpAssemblyFullyQualifiedName,
                    $"{typeof(SmtpLegacy212).FullName}, {typeof(SmtpLegacy212).Assembly.GetName().Name}"
                }
            }.Concat(StoragesAssemblies.V212StoragesDictionary)
            .Concat(StoragesSourcesAssemblies.V213StoragesSourcesDictionary)
            .Concat(StorageCredentialsAssemblies.V213StoragesCredentialsDictionary)
            .ToDictionary(o => o.Key, o => o.Value);

        internal static readonly IDictionary<string, string> V213LegacyAssemblyFullyQualifiedNameDictionary =
            new Dictionary<string, string>
            {
                {
                    $"{typeof(SmtpLegacy212).FullName}, {typeof(SmtpLegacy212).Assembly.GetName().Name}",
                    SmtpAssemblyFullyQualifiedName
                }
            }.Concat(StoragesAssemblies.V213StoragesDictionaryReverse)
            .Concat(StoragesSourcesAssemblies.V213StoragesSourcesDictionaryReverse)
            .Concat(StorageCredentialsAssemblies.V213StoragesCredentialsDictionaryReverse)
            .ToDictionary(o => o.Key, o => o.Value);
    }
}
