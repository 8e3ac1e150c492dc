/*
 * Empty serialization root for script metadata; its attributes let MongoDB restore the registered
 * derived type from the stored discriminator.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.terraform;

[BsonKnownTypes(typeof(EventBridgeTerraformScriptMetadata))]
[BsonDiscriminator(RootClass = true)]
public abstract class ProcessMetadata
{
}
