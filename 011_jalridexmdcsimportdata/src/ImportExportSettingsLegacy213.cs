/*
 * Data contracts that deserialize the root of a 2.1.3 settings export: its storages, core entries,
 * version and optional SMTP settings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Root of a 2.1.3 export. Sections this release did not model (activation key, e-mail
    /// notifications) ride along in ExtraProperties.
    /// </summary>
    [DataContract]
    public sealed class ImportExportSettingsLegacy213
    {
        /// <summary>
        /// Each element is the concrete storage subclass chosen by the converter on
        /// StorageLegacy213.
        /// </summary>
        [DataMember] public IEnumerable<StorageLegacy213> Storages { get; set; }

        [DataMember] public IEnumerable<MetaDefenderCoreLegacy213> MetaDefenderCores { get; set; }

        /// <summary>
        /// Filled by Json.NET with every JSON property no other member matches; init-only, so it is
        /// set once at creation.
        /// </summary>
        [JsonExtensionData] internal IDictionary<string, JToken> ExtraProperties { get; init; }

        [DataMember] public Version Version { get; set; }

        /// <summary>
        /// Null when the export has no SMTP section; EmitDefaultValue false drops a null value when
        /// DataContractSerializer writes it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)] public SmtpLegacy213? Smtp { get; set; }
    }

    [DataContract]
    public sealed class MetaDefenderCoreLegacy213
    {
        /// <summary>
        /// Unlike the 2.1.4 to 2.2.3 shapes, a 2.1.3 core entry has no CorePoolId.
        /// </summary>
        [DataMember] public string Id { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public string Ip { get; set; }
        [DataMember] public string ApiKey { get; init; }
        [DataMember] public TimeSpan Timeout { get; init; }
        [DataMember] public string UserAgent { get; init; }
        [DataMember] public string WorkflowRule { get; init; }
    }

    [DataContract]
    public sealed class SmtpLegacy213
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Host { get; init; }
        [DataMember] public string BaseUrl { get; init; }
        /// <summary>
        /// A plain int, with no range check here.
        /// </summary>
        [DataMember] public int Port { get; init; }
        [DataMember] public string SenderAddress { get; init; }
        [DataMember] public string SenderName { get; init; }
        [DataMember] public string Domain { get; init; }
        [DataMember] public string Username { get; init; }
        [DataMember] public string Password { get; init; }
        [DataMember] public SecureSocketOption SecureSocketOption { get; init; }
        [DataMember] public bool IgnoreCertWarnings { get; init; }
        [DataMember] public bool IsSmtpEnabled { get; init; }
    }
}
