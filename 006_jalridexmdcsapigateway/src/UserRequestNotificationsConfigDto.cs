/*
 * Settings for user-request notifications, holding only an on/off flag and no recipients type.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UserRequestNotificationsConfigDto
    {
        #region Properties
        [DataMember]
        public bool IsEnabled { get; set; }
        #endregion
    }
}
