using System;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Result of a count query
/// </summary>
[Serializable]
public sealed class CountResult
{
    /// <summary>
    /// Number of counted items
    /// </summary>
    public long Count { get; set; }
}
