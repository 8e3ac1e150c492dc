/*
 * Defines the shared fields of every audit entry, stored in MongoDB and exposed through data
 * contract serialization. Each concrete log type supplies a static CreateLog that fills these
 * fields. The root discriminator and known-types list let the driver read entries back as their
 * concrete subclass.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

/// <summary>
/// Subclasses listed here come back as their concrete type when read through AuditLog.
/// </summary>
[BsonDiscriminator(RootClass = true)]
[BsonKnownTypes(
    typeof(FileDiscoveredLog),
    typeof(FileScannedLog),
    typeof(LoginLog),
    typeof(LogoutLog),
    typeof(PostActionLog),
    typeof(ReportLog),
    typeof(StorageLog),
    typeof(MetaDefenderCoreLog),
    typeof(LicenseLog),
    typeof(ProcessLog),
    typeof(ImportExportLog),
    typeof(SmtpLog),
    typeof(NotificationLog),
    typeof(RtpScanLog),
    typeof(DeepCdrLog),
    typeof(UserLog),
    typeof(FileTaggingLog),
    typeof(DeepCdrRemediationLog),
    typeof(MoveDeleteLog),
    typeof(SecurityChecklistItemLog),
    typeof(SecurityChecklistLog),
    typeof(CorePoolLog),
    typeof(EmailNotificationLog),
    typeof(DataRetentionLog),
    typeof(ApiKeyLog)
)]
[DataContract]
public abstract class AuditLog
{
    /// <summary>
    /// Used as both the user id and the user name for entries raised by the system rather than by a
    /// person.
    /// </summary>
    protected const string System = "System";

    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    [DataMember(Name = "Id")]
    public string Id { get; set; }

    [DataMember(Name = "LogAuditLogLevel")]
    public AuditLogLevel LogAuditLogLevel { get; set; }

    [DataMember(Name = "LogType")]
    public LogType LogType { get; set; }

    [DataMember(Name = "Category")]
    public CategoryType Category { get; set; }

    [DataMember(Name = "Details")]
    public string Details { get; set; }

    [DataMember(Name = "UserId")]
    public string UserId { get; set; }

    [DataMember(Name = "UserName")]
    public string UserName { get; set; }

    [DataMember(Name = "TimeStamp")]
    public DateTime TimeStamp { get; set; }
}
