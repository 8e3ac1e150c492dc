/*
 * Receives the top-level import config in its Legacy212 shape. The upgrade reads Storages,
 * MetaDefenderCores, Smtp and the JsonExtensionData catch-all for unmatched members, and ignores
 * Version.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class ImportExportSettingsLegacy212
    {
        [DataMember] public IEnumerable<StorageLegacy212> Storages { get; set; }

        [DataMember] public IEnumerable<MetaDefenderCoreLegacy212> MetaDefenderCores { get; set; }

        [JsonExtensionData] internal IDictionary<string, JToken> ExtraProperties { get; init; }

        [DataMember] public Version Version { get; set; }

        [DataMember(EmitDefaultValue = false)] public SmtpLegacy212? Smtp { get; set; }
    }
}
