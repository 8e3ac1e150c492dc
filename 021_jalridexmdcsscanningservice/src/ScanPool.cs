/*
 * Persisted scan pool: a named, typed group of scan instances with a default flag, audit
 * timestamps and a tenant id.
 */
using jalridex.mdcs.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanPool : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    public required string Name { get; set; }
    public required ScanInstanceType ScanPoolType { get; init; }
    public required bool IsDefault { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
    /// <summary>
    /// Starts as an empty list, so code that reads it never gets null when the instances were not
    /// loaded.
    /// </summary>
    public ICollection<ScanInstance> ScanInstances { get; init; } = new List<ScanInstance>();
}
