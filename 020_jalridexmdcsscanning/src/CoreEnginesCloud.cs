/*
 * Envelope for cloud engine-status replies, which nest the engine list under "data".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalridex.mdcs.scanning
{
    public sealed class CoreEnginesCloud
    {
        [JsonProperty(PropertyName = "data")]
        public IEnumerable<CoreEnginesRest> Data { get; set; }
    }
}
