using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event used to test if a scan instance is operational
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class TestScanInstanceEvent : EventBusInternalMessage
{
    /// <summary>
    /// Url of the scan instance
    /// </summary>
    public required string Url { get; init; }

    /// <summary>
    /// Rules to be checked on the scan instance
    /// </summary>
    public required IEnumerable<string> Rules { get; init; }

    /// <summary>
    /// API key of the scan instance
    /// </summary>
    public string ApiKey { get; init; }

    /// <summary>
    /// User agent used for the requests to the scan instance
    /// </summary>
    public string UserAgent { get; init; }

    /// <summary>
    /// Timeout of the test requests
    /// </summary>
    public required TimeSpan Timeout { get; init; }

    /// <summary>
    /// Flag indicating if the scan instance is a cloud instance
    /// </summary>
    public bool IsCloudInstance { get; init; }
}
