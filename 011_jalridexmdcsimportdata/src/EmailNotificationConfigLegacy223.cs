/*
 * Data-contract models for email notification settings and SMTP server settings.
 * EmailNotificationsConfigLegacy223 groups three notification kinds, and each one derives from a
 * shared base that provides the IsEnabled switch. Two of the kinds also carry a recipients type.
 * SmtpLegacy223 holds the mail server connection and sender details.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class EmailNotificationsConfigLegacy223
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public GeneratedReportNotificationsConfigLegacy223 GeneratedReportNotificationsConfig { get; set; }

        [DataMember]
        public UserRequestNotificationsConfigLegacy223 UserRequestNotificationsConfig { get; set; }

        [DataMember]
        public BlockedFileNotificationsConfigLegacy223 BlockedFileNotificationsConfig { get; set; }
    }

    /// <summary>
    /// Abstract, so it only travels as one of the three concrete notification configs below, and
    /// each of them inherits this IsEnabled flag.
    /// </summary>
    [DataContract]
    public abstract class NotificationsConfigBaseLegacy223
    {
        [DataMember]
        public bool IsEnabled { get; set; }
    }

    [DataContract]
    public sealed class GeneratedReportNotificationsConfigLegacy223 : NotificationsConfigBaseLegacy223
    {
        /// <summary>
        /// Init-only, so the recipients type can be set in an object initializer but not changed
        /// afterwards in code.
        /// </summary>
        [DataMember]
        public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
    }

    /// <summary>
    /// Declares no members of its own, so its whole serialized state is the inherited IsEnabled
    /// flag.
    /// </summary>
    [DataContract]
    public sealed class UserRequestNotificationsConfigLegacy223 : NotificationsConfigBaseLegacy223
    {
    }

    [DataContract]
    public sealed class BlockedFileNotificationsConfigLegacy223 : NotificationsConfigBaseLegacy223
    {
        [DataMember]
        public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
    }

    /// <summary>
    /// Every member except Id is init-only, so after construction only Id can be reassigned in
    /// code.
    /// </summary>
    [DataContract]
    public sealed class SmtpLegacy223
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Host { get; init; }

        [DataMember]
        public string BaseUrl { get; init; }

        [DataMember]
        public int Port { get; init; }

        [DataMember]
        public string SenderAddress { get; init; }

        [DataMember]
        public string SenderName { get; init; }

        [DataMember]
        public string Domain { get; init; }

        [DataMember]
        public string Username { get; init; }

        [DataMember]
        public string Password { get; init; }

        /// <summary>
        /// Stores the SecureSocketOption enum value as given, alongside Port and
        /// IgnoreCertWarnings.
        /// </summary>
        [DataMember]
        public SecureSocketOption SecureSocketOption { get; init; }

        [DataMember]
        public bool IgnoreCertWarnings { get; init; }

        [DataMember]
        public bool IsSmtpEnabled { get; init; }
    }
}
