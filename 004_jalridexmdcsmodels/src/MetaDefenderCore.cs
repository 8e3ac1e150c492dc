/*
 * Connection settings for one MetaDefender Core instance, stored in MongoDB with Id and CorePoolId
 * held as ObjectIds but exposed as strings. The URL is normalized once, in its init accessor.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class MetaDefenderCore
    {
        private readonly string _url;

        [BsonId]
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string CorePoolId { get; set; }

        public string Url
        {
            get => _url;
            init => _url = NormalizeMetaDefenderUrl(value);
        }

        public string Ip { get; set; }

        public string? ApiKey { get; init; }

        public TimeSpan Timeout { get; init; }

        public string? UserAgent { get; init; }

        public string? WorkflowRule { get; init; }

        private static string NormalizeMetaDefenderUrl(string metaDefenderUrl)
        {
            if (string.IsNullOrWhiteSpace(metaDefenderUrl))
            {
                return string.Empty;
            }

            if (metaDefenderUrl.EndsWith("/", StringComparison.Ordinal))
            {
                return metaDefenderUrl.ToLower();
            }

            return $"{metaDefenderUrl.ToLower()}/";
        }
    }
}
