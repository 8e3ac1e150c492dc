/*
 * MongoDB document for a named pool, keyed by an ObjectId kept as a string.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class CorePool
    {
        [BsonId, BsonRepresentation(BsonType.ObjectId)] public string Id { get; set; }
        public string Name { get; set; }
    }
}
