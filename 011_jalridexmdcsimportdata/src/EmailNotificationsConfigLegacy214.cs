/*
 * Email notification settings for legacy import: an id, two on/off switches and the kind of report
 * recipients.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class EmailNotificationsConfigLegacy214
{
    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public bool IsReportGeneratedNotificationEnabled { get; set; }

    /// <summary>
    /// Init-only, like ReportRecipientsType, so it can be set in an object initializer but not
    /// changed afterwards.
    /// </summary>
    [DataMember]
    public bool IsUserRequestNotificationEnabled { get; init; }

    [DataMember]
    public ReportRecipientsTypeLegacy214 ReportRecipientsType { get; init; }
}
