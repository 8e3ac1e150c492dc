/*
 * Onboarding state stored in MongoDB, and a null Id is left out of the serialized document.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class Onboarding
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string Id { get; set; }

        public bool IsOnboardingDone { get; set; }
    }
}
