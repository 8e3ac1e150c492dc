/*
 * Plain container for a CVSS v3 record that keeps every metric, score and the vector string as
 * text. All thirteen properties are required, so an object initializer must set each one. Scores
 * such as BaseScore are strings and must be parsed before numeric comparison.
 */
namespace jalridex.mdss.core.infrastructure;

public sealed class Cvss3
{
    public required string AttackComplexity { get; set; }

    public required string AttackVector { get; set; }

    public required string AvailabilityImpact { get; set; }

    public required string BaseScore { get; set; }

    public required string BaseSeverity { get; set; }

    public required string ConfidentialityImpact { get; set; }

    public required string ExploitabilityScore { get; set; }

    public required string ImpactScore { get; set; }

    public required string IntegrityImpact { get; set; }

    public required string PrivilegesRequired { get; set; }

    public required string Scope { get; set; }

    public required string UserInteraction { get; set; }

    public required string VectorString { get; set; }
}
