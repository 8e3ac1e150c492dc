/*
 * Settings for an external logger, stored in MongoDB. The abstract connection settings are a
 * discriminator root with the syslog UDP settings registered, so the driver can restore the
 * concrete settings type.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class ExternalLoggerConfig
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public bool IsEnabled { get; set; }
        public ExternalLoggerType LoggerType { get; set; }
        public ExternalLoggerConnectionSettings ConnectionSettings { get; set; }
    }

    [BsonKnownTypes(typeof(SyslogUdpConnectionSettings))]
    [BsonDiscriminator(RootClass = true)]
    public abstract class ExternalLoggerConnectionSettings
    {
    }
}
