/*
 * SMTP settings stored in MongoDB for sending mail: host, port, sender, credentials, socket
 * security option and certificate-warning handling. All settings are fixed once created, and a
 * null Id is left out when serialized.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class Smtp
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string Id { get; set; }

        public string Host { get; init; }
        public string BaseUrl { get; init; }
        public int Port { get; init; }
        public string SenderAddress { get; init; }
        public string SenderName { get; init; }
        public string Domain { get; init; }
        public string Username { get; init; }
        public string Password { get; init; }
        public SecureSocketOption SecureSocketOption { get; init; }
        public bool IgnoreCertWarnings { get; init; }
        public bool IsSmtpEnabled { get; init; }
    }
}
