/*
 * Retention settings stored in MongoDB: a number of days for audit records, and report retention
 * that can be enabled with its own day count.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class RetentionConfig
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public int RetentionAuditDays { get; set; }
        public ReportRetention ReportRetentionConfiguration { get; set; }
    }

    public sealed class ReportRetention
    {
        public bool IsEnabled { get; init; }
        public int RetentionDays { get; init; }
    }
}
