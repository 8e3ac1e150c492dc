/*
 * Maps two JSON payloads, a scan instance node's queue and resource figures and a queue count,
 * onto properties. Each property carries both a Newtonsoft and a System.Text.Json name, so either
 * serializer reads and writes the same snake_case keys.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace jalridex.mdcs.scanning;

/// <summary>
/// One node of a scan instance as listed by its node statistics.
/// </summary>
[Serializable]
public class Status
{
    [JsonProperty("address"), JsonPropertyName("address")]
    public string? Address { get; set; }

    [JsonProperty("scan_queue"), JsonPropertyName("scan_queue")]
    public long ScanQueue { get; set; }

    [JsonProperty("total_mem"), JsonPropertyName("total_mem")]
    public long TotalMem { get; set; }

    [JsonProperty("available_mem"), JsonPropertyName("available_mem")]
    public long AvailableMem { get; set; }

    [JsonProperty("total_disk_space"), JsonPropertyName("total_disk_space")]
    public long TotalDiskSpace { get; set; }

    [JsonProperty("free_disk_space"), JsonPropertyName("free_disk_space")]
    public long FreeDiskSpace { get; set; }
}

[Serializable]
public class ScanQueue
{
    /// <summary>
    /// Mapped from "number_in_queue", a bare count with no node address, unlike the per-node
    /// Status.
    /// </summary>
    [JsonProperty("number_in_queue"), JsonPropertyName("number_in_queue")]
    public long NumberInQueue { get; set; }
}
