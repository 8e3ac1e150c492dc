/*
 * Settings for generated-report notifications: an on/off switch and a recipients type, both
 * serialized as data members.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GeneratedReportNotificationsConfigDto
    {
        #region Properties
        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public GeneratedReportNotificationsRecipientsTypeDto RecipientsType { get; set; }
        #endregion
    }
}
