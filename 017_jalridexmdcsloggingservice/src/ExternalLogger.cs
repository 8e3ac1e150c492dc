/*
 * Holds a stored external logger configuration for one tenant. The connection settings are kept as
 * a raw JSON document, and its shape depends on LoggerType.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class ExternalLogger() : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    public required bool IsEnabled { get; set; }
    public required ExternalLoggerType LoggerType { get; init; }
    /// <summary>
    /// Newtonsoft.Json reads and writes this JsonDocument property through
    /// JsonDocumentJsonConverter.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(JsonDocumentJsonConverter))]
    public required JsonDocument? ConnectionSettings { get; init; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
}
