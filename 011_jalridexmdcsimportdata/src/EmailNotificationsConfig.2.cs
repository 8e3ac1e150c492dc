/*
 * Defines the data-contract shape of email notification settings, with one Id and three optional
 * sections: generated report, user request and blocked file. Each section derives from an abstract
 * base that supplies its IsEnabled flag. The generated-report and blocked-file sections also add a
 * RecipientsType, typed by an enum from the models namespace; it is init-only, so it can be set
 * only while the object is created. No property has an initializer, so any section missing from
 * the input stays null.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <inheritdoc cref="jalridex.mdcs.models.EmailNotificationsConfig" />
    [DataContract]
    public sealed class EmailNotificationsConfigLegacy222
    {
        /// <summary>
        /// Id has no default and no checks here, so it stays null when the input omits it.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Email config notification for generated report
        /// </summary>
        [DataMember]
        public GeneratedReportNotificationsConfigLegacy222 GeneratedReportNotificationsConfig { get; set; }

        /// <summary>
        /// Email config notification for user request
        /// </summary>
        [DataMember]
        public UserRequestNotificationsConfigLegacy222 UserRequestNotificationsConfig { get; set; }

        /// <summary>
        /// Email config notification for blocked file
        /// </summary>
        [DataMember]
        public BlockedFileNotificationsConfigLegacy222 BlockedFileNotificationsConfig { get; set; }
    }

    /// <inheritdoc cref="jalridex.mdcs.models.EmailNotificationsConfig" />
    [DataContract]
    public abstract class NotificationsConfigBaseLegacy222
    {
        /// <inheritdoc cref="NotificationsConfigBase.IsEnabled" />
        [DataMember]
        public bool IsEnabled { get; set; }
    }

    /// <inheritdoc cref="GeneratedReportNotificationsConfig" />
    [DataContract]
    public sealed class GeneratedReportNotificationsConfigLegacy222 : NotificationsConfigBaseLegacy222
    {
        /// <inheritdoc cref="GeneratedReportNotificationsConfig.RecipientsType" />
        [DataMember]
        public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
    }

    /// <inheritdoc cref="UserRequestNotificationsConfig" />
    [DataContract]
    public sealed class UserRequestNotificationsConfigLegacy222 : NotificationsConfigBaseLegacy222
    {
    }

    /// <inheritdoc cref="BlockedFileNotificationsConfig" />
    [DataContract]
    public sealed class BlockedFileNotificationsConfigLegacy222 : NotificationsConfigBaseLegacy222
    {
        /// <inheritdoc cref="BlockedFileNotificationsConfig.RecipientsType" />
        [DataMember]
        public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
    }
}
