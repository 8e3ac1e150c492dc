/*
 * MongoDB documents for stored log entries. Each entry holds a level kept as its name string, a
 * rendered message, a UTC timestamp and nested properties. Stored fields with no matching property
 * are skipped on read.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using jalridex.mdcs.common;

namespace jalridex.mdcs.models
{
    [BsonIgnoreExtraElements]
    public sealed class SerilogLog
    {
        private DateTime _timestamp;

        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(BsonType.String)]
        public LogLevel Level { get; set; }

        public LogProperties Properties { get; set; }
        public string RenderedMessage { get; set; }

        public DateTime Timestamp
        {
            get => _timestamp;
            // Each assigned value is converted to UTC, and Local and Unspecified kinds are treated
            // as local time. For example, 10:00 at UTC+2 is kept as 08:00.
            set => _timestamp = value.ToUniversalTime();
        }
    }

    public sealed class LogProperties
    {
        public LogType LogType { get; set; }
        public CategoryType Category { get; set; }
        public DateTime EventTimestamp { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
    }
}
