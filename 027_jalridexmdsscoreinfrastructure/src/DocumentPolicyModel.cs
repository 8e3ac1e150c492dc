namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A document policy filter as DocumentExtensions.MapToDocumentPolicyFilters reads it.
/// </summary>
public sealed class DocumentPolicyModel
{
    public string Id { get; set; }
    public object? Scanners { get; set; }
    public string? Type { get; set; }
    public object? Extensions { get; set; }
}
