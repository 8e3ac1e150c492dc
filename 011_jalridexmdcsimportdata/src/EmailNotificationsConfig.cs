/*
 * Data contracts for email notification settings. One record with an Id groups three per-event
 * configs. Each config inherits an on/off flag from a shared abstract base, and two of them also
 * pick a recipients type.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class EmailNotificationsConfigLegacy217
{
    [DataMember] public string Id { get; set; }
    /// <summary>
    /// None of the three nested configs is initialized, so any config not assigned stays null.
    /// </summary>
    [DataMember] public GeneratedReportNotificationsConfigLegacy217 GeneratedReportNotificationsConfig { get; set; }
    [DataMember] public UserRequestNotificationsConfigLegacy217 UserRequestNotificationsConfig { get; set; }
    [DataMember] public BlockedFileNotificationsConfigLegacy217 BlockedFileNotificationsConfig { get; set; }
}

[DataContract]
public abstract class NotificationsConfigBaseLegacy217
{
    [DataMember] public bool IsEnabled { get; set; }
}

[DataContract]
public sealed class GeneratedReportNotificationsConfigLegacy217 : NotificationsConfigBaseLegacy217
{
    /// <summary>
    /// Init-only, so code can set it only in an object initializer; after that it cannot be
    /// reassigned.
    /// </summary>
    [DataMember] public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
}

[DataContract]
public sealed class UserRequestNotificationsConfigLegacy217 : NotificationsConfigBaseLegacy217
{
}

[DataContract]
public sealed class BlockedFileNotificationsConfigLegacy217 : NotificationsConfigBaseLegacy217
{
    [DataMember] public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
}
