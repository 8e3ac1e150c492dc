/*
 * One checklist entry, stored in MongoDB. Its title, priority and how-to-fix link are fixed at
 * creation, while its status, enabled flag and failure reason stay mutable.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class SecurityChecklistItem
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public SecurityChecklistItemTitle Title { get; init; }
        public SecurityChecklistItemStatus Status { get; set; }
        public SecurityChecklistPriority Priority { get; init; }
        public bool IsEnabled { get; set; }
        public string HowToFixLink { get; init; }
        public string FailureReason { get; set; }
    }
}
