/*
 * Holds what is needed to send one file to a scan instance and follow it up: target URL,
 * credentials, file identity and name, workflow rules, storage labels and content. ContentData,
 * LogDetails and Content are marked JsonIgnore and are left out of serialized copies. A
 * deserialized request therefore has no content stream or log template.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using jalridex.mdcs.common;
using jalridex.mdss.downloader;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning;


[Serializable]
public sealed class ScanRequest
{
    /// <summary>
    /// With this constructor, an object initializer must set every required member.
    /// </summary>
    public ScanRequest()
    {
    }

    /// <summary>
    /// A request for one ad-hoc upload through <see cref="IScan"/>, which sends <see cref="Content"/>.
    /// </summary>
    [SetsRequiredMembers]
    public ScanRequest(string scanUrl)
    {
        // The required strings and rules are filled with empty values, while IsCloudInstance is
        // left false.
        ScanUrl = scanUrl;
        Filename = string.Empty;
        WorkflowRules = [];
        FileId = string.Empty;
    }

    public required string ScanUrl { get; init; }

    [JsonIgnore]
    public ContentData? ContentData { get; init; }

    public string? ApiKey { get; init; }
    public required string Filename { get; init; }

    [JsonIgnore]
    public TemplateLog? LogDetails { get; init; }

    public string? UserAgent { get; init; }
    public IEnumerable<string> Passwords { get; init; } = [];
    public required IList<string> WorkflowRules { get; init; }
    /// <summary>
    /// SessionCookie alone has a public setter, so it can be replaced after the request is built.
    /// </summary>
    public string? SessionCookie { get; set; }
    public required string FileId { get; init; }
    public required bool IsCloudInstance { get; init; }

    public string? StorageOrigin { get; init; }
    public string? StorageName { get; init; }
    public string? StorageId { get; init; }
    public string? ScanInstanceId { get; init; }
    public ScanInstanceTypeDto? ScanInstanceType { get; init; }

    [JsonIgnore]
    public Stream? Content { get; init; }
    /// <summary>
    /// ContentLength is a separate value, not read from Content; it stays 0 unless set.
    /// </summary>
    public long ContentLength { get; init; }
    public string? WorkflowRule { get; init; }
    public string? ScanId { get; init; }
}
