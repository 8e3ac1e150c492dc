/*
 * Deep CDR post-action settings: an enable flag and an original-file handling type.
 */
namespace jalridex.mdcs.models
{
    public sealed class DeepCdrConfig
    {
        public bool IsDeepCdrPostActionEnabled { get; set; }

        public DeepCdrOriginalFileHandlingType DeepCdrOriginalFileHandlingType { get; set; }
    }
}
