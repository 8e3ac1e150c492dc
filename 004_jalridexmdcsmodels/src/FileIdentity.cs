/*
 * MongoDB record linking a file path and last-modified time to a storage hash and owning storage
 * id, flagged when it came from real time.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace jalridex.mdcs.models
{
    public sealed class FileIdentity
    {
        [BsonId, BsonRepresentation(BsonType.ObjectId)] public string Id { get; set; }
        public string FilePath { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public string StorageFileHash { get; set; }
        [BsonRepresentation(BsonType.ObjectId)] public string StorageId { get; set; }
        public bool IsFromRealTime { get; set; }
    }
}
