/*
 * Holds one optional flag, where null means ReplaceOriginalObject was not given.
 */
namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public class DeepCdrRemediationConfigDto
    {
        public bool? ReplaceOriginalObject { get; set; }
    }
}
