/*
 * Result of updating e-mail notification settings: the outcome plus the initial and new configs.
 * None of these three is a data member, so clients receive only the base key and message.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateEmailNotificationsConfigDto : RestResponse
    {
        #region Properties

        internal ResultType Result { get; init; }

        internal EmailNotificationsConfig NewEmailNotificationsConfig { get; init; }

        internal EmailNotificationsConfig InitialEmailNotificationsConfig { get; init; }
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
