/*
 * Persisted scan instance: an endpoint URL with an optional API key and timeout. It belongs to one
 * scan pool through ScanPoolId and carries audit timestamps and a tenant id for multi-tenant
 * filtering.
 */
using jalridex.mdcs.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanInstance : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    public required string ScanPoolId { get; init; }
    public required string Url { get; init; }
    public string? ApiKey { get; init; } = null;
    public required TimeSpan Timeout { get; init; }
    public required ScanInstanceType ScanInstanceType { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
    public ScanPool ScanPool { get; init; }
}
