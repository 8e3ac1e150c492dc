/*
 * Base record for one file in storage, saved in MongoDB under its own ObjectId, linked to a scan,
 * and carrying path, hash, size, owner and source.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public class FileBase
    {
        [BsonId, BsonRepresentation(BsonType.ObjectId)] public string Id { get; set; }
        /// <summary>
        /// Serialized as an ObjectId, so a non-null value must be a valid ObjectId string.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)] public string ScanId { get; set; }
        public string MetaDefenderCoreUrl { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
        public FileOwner FileOwner { get; set; }
        public FileSource FileSource { get; set; }
        public long Size { get; set; }
    }
}
