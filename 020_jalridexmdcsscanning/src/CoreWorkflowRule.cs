/*
 * Defines the JSON shape of a workflow rule: its name, maximum file size and global timeout
 * (enabled flag and value). Every property carries both System.Text.Json and Newtonsoft.Json
 * attributes, so either serializer maps the same snake_case keys.
 */
using System;
using System.Text.Json.Serialization;

namespace jalridex.mdcs.scanning;

[Serializable]
public sealed class CoreWorkflowRule
{
    [JsonPropertyName("global_timeout"), Newtonsoft.Json.JsonProperty("global_timeout")]
    public required GlobalTimeout GlobalTimeout { get; init; }
    [JsonPropertyName("max_file_size"), Newtonsoft.Json.JsonProperty("max_file_size")]
    public required long MaxFileSize { get; init; }
    [JsonPropertyName("name"), Newtonsoft.Json.JsonProperty("name")]
    public required string Name { get; init; }
}

[Serializable]
public sealed class GlobalTimeout
{
    [JsonPropertyName("enabled"), Newtonsoft.Json.JsonProperty("enabled")]
    public required bool Enabled { get; init; }
    [JsonPropertyName("value"), Newtonsoft.Json.JsonProperty("value")]
    public required int Value { get; init; }
}
