/*
 * Summary of a security checklist: a score, counts of resolved and enabled items, and whether the
 * checklist is enabled. It also has an internal Success or failure outcome that is not serialized.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetSecurityChecklistInfoDto : RestResponse
    {
        #region Properties
        internal ResultType Result { get; init; }

        [DataMember]
        public float Score { get; set; }

        [DataMember]
        public int ResolvedItemsCount { get; set; }

        [DataMember]
        public int EnabledItemsCount { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }
        #endregion

        #region Public enums
        internal enum ResultType
        {
            Success,

            FailedToRetrieveSecurityChecklist
        }
        #endregion
    }
}
