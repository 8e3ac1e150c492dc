/*
 * Reads and adds type entries on a storage JSON token, writing each type name in the "FullName,
 * AssemblyName" form built from a Type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;

namespace jalridex.mdcs.import.data;

internal static class JsonStorageParser
{
    /// <summary>
    /// If ProtocolType is absent, a null reaches Value&lt;long&gt;, which throws
    /// ArgumentNullException; that is the failure the protocol-type caller wraps.
    /// </summary>
    internal static long GetStorageProtocolTypeValue(JToken currentJToken) =>
        currentJToken["StorageType"]!["ProtocolType"].Value<long>();

    internal static JProperty? GetStorageSourceType(JToken current) =>
        JObjectParser.GetPropertyType(current, "Source");

    internal static JProperty? GetStorageCredentialType(JToken current) =>
        JObjectParser.GetPropertyType(current, "StorageCredentials");

    internal static void AddStorageCredentialType(JToken current, Type type) =>
        JObjectParser.AddType(current, "StorageCredentials", $"{type.FullName}, {type.Assembly.GetName().Name}");

    internal static void AddStorageSourceType(JToken current, Type type) =>
        JObjectParser.AddType(current, "Source", $"{type.FullName}, {type.Assembly.GetName().Name}");
}
