/*
 * Declares an empty serializable configuration type with no settings of its own.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public class ScanFileVersionsRemediationConfigDto;
}
