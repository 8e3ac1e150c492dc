/*
 * Declares an empty serializable configuration type with no members of its own.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public class KeepRemediationConfigDto;
}
