/*
 * Response contracts for reverting an encrypted file; both hide RestResponse's Result with an
 * internal member of their own.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RevertEncryptedFileDto : RestResponse
    {
        [DataMember] internal new Result Result { get; init; }
        [DataMember] public string RevertedFilePath { get; set; }
    }

    [DataContract]
    public sealed class RevertEncryptedFileStartDto : RestResponse
    {
        internal new enum ResultType
        {
            Success,
            FailedToStartDecryption,
            FailedFileDecrypting,
            FailedFileNotFound
        }

        /// <summary>
        /// This member has no DataMember, so the data contract leaves it out.
        /// </summary>
        internal new ResultType Result { get; init; }

        [DataMember] public string FilePathToRevert { get; set; }
    }
}
