/*
 * Describes one scan engine from the engine-status reply and maps its snake_case JSON fields onto
 * properties. On-premises servers return a bare list of these, and cloud servers return them
 * inside the envelope.
 */
using System;
using Newtonsoft.Json;

namespace jalridex.mdcs.scanning
{
    /// <summary>
    /// With opt-in serialization, only properties that carry JsonProperty are read or written, so a
    /// new property without the attribute stays at its default.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CoreEnginesRest
    {
        [JsonProperty(PropertyName = "abandoned")]
        public bool Abandoned { get; set; }

        [JsonProperty(PropertyName = "active")]
        public bool Active { get; set; }

        /// <summary>
        /// The definition time stays raw text, unlike DownloadTime, which Json.NET must parse into
        /// a DateTime.
        /// </summary>
        [JsonProperty(PropertyName = "def_time")]
        public string DefTime { get; set; }

        [JsonProperty(PropertyName = "download_progress")]
        public int DownloadProgress { get; set; }

        [JsonProperty(PropertyName = "download_time")]
        public DateTime DownloadTime { get; set; }

        [JsonProperty(PropertyName = "eng_id")]
        public string EngId { get; set; }

        [JsonProperty(PropertyName = "eng_name")]
        public string EngName { get; set; }

        [JsonProperty(PropertyName = "eng_type")]
        public string EngType { get; set; }

        [JsonProperty(PropertyName = "eng_ver")]
        public string EngineVersion { get; set; }

        [JsonProperty(PropertyName = "engine_type")]
        public string EngineType { get; set; }

        [JsonProperty(PropertyName = "pinned")]
        public bool Pinned { get; set; }

        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "db_ver")]
        public string DbVer { get; set; }
    }
}
