/*
 * Two positional records share a boolean flag; only the first adds tag text.
 */
namespace jalridex.mdss.remediations;

public record FileKeepMetadata(bool IsCdrDependentAction, string TagMetadata);
public record FileDeleteMetadata(bool IsCdrDependentAction);
