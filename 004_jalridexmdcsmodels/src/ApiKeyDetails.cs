/*
 * Polymorphic base for API key details; the discriminator records the concrete subclass.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

[BsonDiscriminator(RootClass = true)]
[BsonKnownTypes(
    typeof(ApiKeyUserDetails)
)]
public abstract class ApiKeyDetails
{
}
