/*
 * Remediation settings for files judged allowed; it adds nothing to its base class.
 */
namespace jalridex.mdcs.models
{
    public sealed class AllowedFileRemediationConfig : RemediationConfig
    {
        public AllowedFileRemediationConfig()
        {
        }
    }
}
