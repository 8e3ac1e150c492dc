/*
 * A reset token stored in MongoDB for one user, valid between a start and end time and fixed once
 * created.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class ResetToken
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string UserId { get; init; }

        public string SecureToken { get; init; }
        public DateTime StartValidityTime { get; init; }
        public DateTime EndValidityTime { get; init; }
    }
}
