/*
 * Abstract base for per-verdict remediation settings, stored in MongoDB with a type discriminator
 * so each subclass can be rebuilt from its document.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    /// <summary>
    /// Any new subclass must be added to BsonKnownTypes, or documents of that type will not map
    /// back to it.
    /// </summary>
    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(SanitizedFileRemediationConfig), typeof(AllowedFileRemediationConfig),
        typeof(BlockedFileRemediationConfig))]
    public abstract class RemediationConfig
    {
        public bool IsEnabled { get; set; }
        public MoveRemediationStorageConfig MoveRemediationStorageConfig { get; set; }

        protected RemediationConfig()
        {
            // Each config starts disabled with an empty move target, so HasDefaultValues is true
            // until ids are set.
            MoveRemediationStorageConfig = new MoveRemediationStorageConfig { };
        }
    }

    public sealed class SanitizedFileRemediationConfig : RemediationConfig
    {
    }
}
