/*
 * JSON models for a scan instance's health reply, covering statuses, license and scan queue. Every
 * property is mapped for both System.Text.Json and Newtonsoft.Json, and the warning is suppressed
 * because deserialization fills the non-nullable properties.
 */
#pragma warning disable CS8618 // Non-nullable field 'fields' is uninitialized. Consider declaring as nullable.

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace jalridex.mdcs.scanning
{
    [Serializable]
    public class ScanInstanceHealthStatus
    {
        /// <summary>
        /// C# property names differ from the JSON names, so both attributes are needed for the
        /// mapping to hold in either serializer.
        /// </summary>
        [JsonPropertyName("statuses"), Newtonsoft.Json.JsonProperty("statuses")]
        public List<Status> Stats { get; set; }

        [JsonPropertyName("license"), Newtonsoft.Json.JsonProperty("license")]
        public License LicenseStatus { get; set; }
        
        [JsonPropertyName("scan_queue"), Newtonsoft.Json.JsonProperty("scan_queue")]
        public ScanQueue ScanQueue { get; set; }
        
    }

    [Serializable]
    public class License
    {
        /// <summary>
        /// An explicit parameterless constructor is marked as the one System.Text.Json should use.
        /// </summary>
        [JsonConstructor]
        public License()
        {
        }

        [JsonPropertyName("status"), Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }
    }
}
