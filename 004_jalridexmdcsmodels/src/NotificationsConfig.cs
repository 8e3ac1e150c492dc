/*
 * Email notification settings stored in MongoDB. One document holds separate configs for user
 * requests, generated reports and blocked files, and each config has its own IsEnabled flag from
 * NotificationsConfigBase. The base is a discriminator root with its three subclasses registered,
 * so the driver restores the concrete type. SendNotificationResult reports the outcome of one
 * send.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class BlockedFileNotificationsConfig : NotificationsConfigBase
    {
        public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
    }

    public sealed class EmailNotificationsConfig
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public UserRequestNotificationsConfig UserRequestNotificationsConfig { get; init; }
        public GeneratedReportNotificationsConfig GeneratedReportNotificationsConfig { get; init; }
        public BlockedFileNotificationsConfig BlockedFileNotificationsConfig { get; init; }
    }

    public sealed class GeneratedReportNotificationsConfig : NotificationsConfigBase
    {
        public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
    }

    [BsonDiscriminator(RootClass = true)]
    [BsonKnownTypes(typeof(UserRequestNotificationsConfig), typeof(GeneratedReportNotificationsConfig), typeof(BlockedFileNotificationsConfig))]
    public abstract class NotificationsConfigBase
    {
        public bool IsEnabled { get; set; }
    }

    public sealed class SendNotificationResult
    {
        public string ScanName { get; init; }
        public string FileName { get; init; }
        /// <summary>
        /// Both recipient lists start as empty arrays. A result built without them therefore
        /// enumerates to nothing rather than null.
        /// </summary>
        public IEnumerable<string> AllRecipients { get; init; } = Array.Empty<string>();
        public IEnumerable<string> FailedToSendEmailAddresses { get; init; } = Array.Empty<string>();
    }

    public sealed class UserRequestNotificationsConfig : NotificationsConfigBase
    {
    }
}
