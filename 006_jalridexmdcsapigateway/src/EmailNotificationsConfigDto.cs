/*
 * Shapes e-mail notification settings for the API. BlockedFileNotificationsConfigDto holds one
 * on/off switch and its recipients type. EmailNotificationsConfigDto groups three per-kind configs
 * into a RestResponse with an internal outcome.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class BlockedFileNotificationsConfigDto
    {
        #region Properties
        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public BlockedFileNotificationsRecipientsTypeDto RecipientsType { get; set; }
        #endregion
    }

    [DataContract]
    public sealed class EmailNotificationsConfigDto : RestResponse
    {
        #region Properties
        [DataMember]
        public GeneratedReportNotificationsConfigDto GeneratedReportNotificationsConfig { get; set; }

        [DataMember]
        public UserRequestNotificationsConfigDto UserRequestNotificationsConfig { get; set; }

        [DataMember]
        public BlockedFileNotificationsConfigDto BlockedFileNotificationsConfig { get; set; }

        /// <summary>
        /// Hides the base Result and is not a data member. The Success or NotFound outcome stays
        /// internal, while the key, message and the three configs are serialized.
        /// </summary>
        internal ResultType Result { get; init; }
        #endregion

        #region Public enums
        internal enum ResultType
        {
            Success,

            NotFound
        }
        #endregion
    }
}
