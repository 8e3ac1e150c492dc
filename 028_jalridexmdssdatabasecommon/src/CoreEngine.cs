/*
 * Describes one engine by optional id, name, engine and database versions and definition time.
 * GetHash in CoreEnginesExtensions combines lists of these into a hash that ignores list order.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class CoreEngine
{
    public string? EngineId { get; set; }
    public required string EngineName { get; set; }
    public required string EngineVersion { get; set; }
    public required string DbVersion { get; set; }
    public required string DefinitionTime { get; set; }
}
