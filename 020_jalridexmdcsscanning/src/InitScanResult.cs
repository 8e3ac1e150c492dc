/*
 * Maps the JSON reply to a scan start request onto properties and treats any non-empty err value
 * as an error.
 */
using Newtonsoft.Json;
namespace jalridex.mdcs.scanning
{
    /// <summary>
    /// init scan response
    /// </summary>
    [JsonObject]
    public sealed class InitScanResult
    {
        [JsonProperty(PropertyName = "data_id")]
        public string DataId { get; set; } = null!;

        [JsonProperty(PropertyName = "rest_ip")]
        public string RestIp { get; set; } = null!;

        [JsonProperty(PropertyName = "err", NullValueHandling = NullValueHandling.Ignore)]
        public string Error { get; set; } = null!;

        /// <summary>
        /// Not serialized; an err that is missing, null or "" leaves HasError false.
        /// </summary>
        [JsonIgnore]
        public bool HasError => !string.IsNullOrEmpty(Error);
    }
}
