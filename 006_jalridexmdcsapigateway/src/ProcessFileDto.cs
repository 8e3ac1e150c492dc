/*
 * Result DTO for file processing: a hidden internal outcome enum plus the produced file ids, with
 * static factories that fill a failure result, response key and message for each failure case.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ProcessFileDto : RestResponse
    {
        /// <summary>
        /// Hides the base ResultType with file-processing outcomes; as an internal member, the
        /// Result using it is not a DataMember.
        /// </summary>
        internal new enum ResultType
        {
            Success,
            FailedFileNotFound,
            FailedStorageNotFound,
            FailedLicenseIssue,
            FailedInvalidStorageType,
            FailedFilePathIsEmpty
        }

        internal new ResultType Result { get; init; }

        /// <summary>
        /// Set only on success; none of the failure factories below assign it, so it stays null for
        /// them.
        /// </summary>
        [DataMember]
        public IEnumerable<string> FileIds { get; set; }

        /// <summary>
        /// The caller's key and message are used as given, and filePath is passed as the "filePath"
        /// message parameter.
        /// </summary>
        internal static ProcessFileDto GetProcessFileDtoFailedFileNotFound(string filePath, string responseKey, string responseMessage) => new()
        {
            Result = ResultType.FailedFileNotFound,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage,
            ResponseMessageParams = new Dictionary<string, string> { ["filePath"] = filePath }
        };

        /// <summary>
        /// Both key and message come from the localization constants.
        /// </summary>
        internal static ProcessFileDto GetProcessFileDtoFailedFilePathIsEmpty() => new()
        {
            Result = ResultType.FailedFilePathIsEmpty,
            ResponseKey = UiLocalizationKey.ProcessFileFailedFilePathIsEmpty,
            ResponseMessage = UiLocalizationMessage.ProcessFileFailedFilePathIsEmpty
        };

        /// <summary>
        /// Key is localized but the message is a fixed English string.
        /// </summary>
        internal static ProcessFileDto GetProcessFileDtoFailedStorageNotFound() => new()
        {
            Result = ResultType.FailedStorageNotFound,
            ResponseKey = UiLocalizationKey.ProcessFileFailedStorageNotFound,
            ResponseMessage = "We were unable to process the file. The storage could not be found"
        };
    }
}
