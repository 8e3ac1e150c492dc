/*
 * A security checklist for one storage, stored in MongoDB, with a score, its items and the time of
 * its last update. The score, items and update time are fixed once created, while IsEnabled can
 * change.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class SecurityChecklist
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string StorageId { get; set; }

        public DateTime LastUpdateTime { get; init; }
        public float Score { get; init; }
        /// <summary>
        /// This list has no initializer, so it is null unless set when the checklist is created.
        /// </summary>
        public IList<SecurityChecklistItem> Items { get; init; }
        public bool IsEnabled { get; set; }
    }
}
