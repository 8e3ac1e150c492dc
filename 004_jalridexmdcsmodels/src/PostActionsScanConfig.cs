/*
 * Bundles the actions that run after a scan. The Deep CDR and move/delete configs are created by
 * default.
 */
namespace jalridex.mdcs.models
{
    public sealed class PostActionsScanConfig
    {
        /// <summary>
        /// Starts null; FileTaggingConfig.CreateDefault supplies a filled one.
        /// </summary>
        public FileTaggingConfig FileTaggingConfig { get; set; }

        public DeepCdrConfig DeepCdrConfig { get; set; } = new();

        public MoveDeleteRemediationConfig MoveDeleteRemediationConfig { get; set; } = new();
    }
}
