/*
 * Record with a config string and lists of repo tags and layers, all nullable.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace jalridex.mdcs.scanning.service;

internal sealed record ImageManifest
{
    public string? Config { get; set; }
    public List<string>? RepoTags { get; set; }
    public List<string>? Layers { get; set; }
}
