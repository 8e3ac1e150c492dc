/*
 * Request body for updating e-mail notification settings. It reuses the same three per-kind config
 * DTOs that the response serializes, so the shapes sent and received match.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{

    [DataContract]
    public sealed class EmailNotificationsConfigParameters
    {
        #region Properties
        [DataMember]
        public GeneratedReportNotificationsConfigDto GeneratedReportNotificationsConfig { get; set; }

        [DataMember]
        public UserRequestNotificationsConfigDto UserRequestNotificationsConfig { get; set; }

        [DataMember]
        public BlockedFileNotificationsConfigDto BlockedFileNotificationsConfig { get; set; }
        #endregion
    }
}
