/*
 * Response for reading a security checklist. It holds the items, last update time, a float score
 * and an enabled flag, plus an internal outcome for a missing checklist, a missing storage or a
 * storage of the wrong type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetSecurityChecklistDto : RestResponse
    {
        #region Properties
        /// <summary>
        /// Hides the base Result and is not a data member. Clients see a failure only through the
        /// response key and message.
        /// </summary>
        internal ResultType Result { get; init; }

        [DataMember]
        public IEnumerable<SecurityChecklistItemDto> Items { get; set; }

        [DataMember]
        public DateTime LastUpdateTime { get; set; }

        [DataMember]
        public float Score { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }
        #endregion

        #region Public enums
        internal enum ResultType
        {
            Success,

            FailedToGetSecurityChecklistNotFound,

            FailedToGetSecurityChecklistStorageNotFound,

            FailedToGetSecurityChecklistStorageNotOfTypeAmazon
        }
        #endregion
    }
}
