/*
 * Response to updating a security checklist item. The item is serialized, while the outcome and
 * the storage model stay internal.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateSecurityChecklistItemDto : RestResponse
    {
        #region Properties

        [DataMember]
        public SecurityChecklistItemDto Item { get; set; }

        internal ResultType Result { get; init; }

        internal mdcs.models.Storage Storage { get; init; }
        #endregion

        #region Public enums
        /// <summary>
        /// Failures cover a missing storage or one that is not Amazon S3, a missing or disabled
        /// checklist, and an item that cannot be retrieved.
        /// </summary>
        internal enum ResultType
        {
            Success,

            FailedToUpdateSecurityChecklistItemStorageNotFound,

            FailedToUpdateSecurityChecklistItemStorageNotOfTypeAmazonS3,

            FailedToUpdateSecurityChecklistItemCannotRetrieveItem,

            FailedToUpdateSecurityChecklistItemChecklistNotFound,

            FailedToUpdateSecurityChecklistItemChecklistNotEnabled
        }
        #endregion
    }
}
