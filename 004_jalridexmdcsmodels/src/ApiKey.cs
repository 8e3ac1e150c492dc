/*
 * Stores one API key as a MongoDB document: its value, scope, type, creation time and polymorphic
 * details, such as the id of a user.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

public sealed class ApiKey
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }
    public string Value { get; set; }
    public ApiKeyScope Scope { get; set; }
    public ApiKeyType Type { get; set; }
    public ApiKeyDetails Details { get; set; }
    public DateTime CreatedAt { get; set; }
}
