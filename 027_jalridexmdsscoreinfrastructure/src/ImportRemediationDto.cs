/*
 * Adds no members of its own; it reuses everything from AddRemediationDto under a separate sealed
 * type.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class ImportRemediationDto : AddRemediationDto;
}
