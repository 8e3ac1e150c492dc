/*
 * Remediation settings for blocked files, adding a handling type of
 * MoveDeleteRemediationHandlingType.
 */
namespace jalridex.mdcs.models
{
    public sealed class BlockedFileRemediationConfig : RemediationConfig
    {
        public MoveDeleteRemediationHandlingType BlockedFileHandlingType { get; set; }

        public BlockedFileRemediationConfig()
        {
        }

    }
}
