/*
 * Internal result holder for a scan-configuration update. It holds nullable outcome codes for the
 * overall update, file tagging and remediation, plus the storage and before-and-after copies of
 * the settings. None of its own members carries DataMember.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateScanConfigDto : RestResponse
    {
        internal enum UpdateScanConfigResultType { Success, FailedStorageNotFound, FailedToUpdateStorage }
        /// <summary>
        /// This enum has only failure members, so a tagging step with no failure can be shown only
        /// by leaving FileTaggingResult null.
        /// </summary>
        internal enum FileTaggingResultType { FailedAtLeastOneTagShouldBeEnabled, FailedDuplicateKeys }
        internal enum MoveDeleteRemediationResultType { FailedCircularMoveRemediationForBlockedFiles, FailedCircularMoveRemediationForSanitizedFiles, FailedCircularMoveRemediationForAllowedFiles, FailedStorageNotFound, FailedToUpdateStorage, FailedSameLocation }
        internal UpdateScanConfigResultType? UpdateScanConfigResult { get; set; }
        internal FileTaggingResultType? FileTaggingResult { get; set; }
        internal MoveDeleteRemediationResultType? MoveDeleteRemediationResult { get; set; }

        internal Storage? Storage { get; init; }
        /// <summary>
        /// The tuple keeps the initial and modified new-files settings together in one property.
        /// </summary>
        internal (NewFilesScanConfig InitialNewFilesScanConfig, NewFilesScanConfig ModifiedNewFilesScanConfig) NewFilesScanConfig { get; set; }
        internal PostActionsScanConfig? InitialPostActionsScanConfig { get; init; }
        internal PostActionsScanConfig? ModifiedPostActionsScanConfig { get; set; }
    }
}
