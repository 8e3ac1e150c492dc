/*
 * Holds a cancel-scan reply mapped by Newtonsoft.Json: the data_id and an optional err text.
 */
using Newtonsoft.Json;

namespace jalridex.mdcs.scanning
{
    [JsonObject]
    public sealed class CancelScanResult
    {
        [JsonProperty(PropertyName = "data_id")]
        public string DataId { get; set; }
        [JsonProperty(PropertyName = "err", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; }

        /// <summary>
        /// True only when err is non-empty; null or an empty string counts as no error, and this
        /// flag is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public bool HasError => !string.IsNullOrEmpty(Error);
    }
}
