/*
 * Maps an AWS service exception's error code string onto a small enum. The match ignores case, so
 * "nosuchkey" becomes NoSuchKey.
 */
using System;
using Amazon.Runtime;

namespace jalridex.mdcs.amazon
{
    public enum AmazonServiceExceptionCode
    {
        InvalidAccessKeyId,
        SignatureDoesNotMatch,
        NoSuchBucket,
        PermanentRedirect,
        NoSuchKey,
        Unknown,
    }

    public static class AmazonServiceExceptionExtensions
    {
        public static AmazonServiceExceptionCode ToErrorCode(this AmazonServiceException serviceException)
        {
            // A null or unlisted code fails to parse and is reported as Unknown.
            if (!Enum.TryParse<AmazonServiceExceptionCode>(serviceException.ErrorCode, true, out var amazonServiceExceptionCode))
            {
                return AmazonServiceExceptionCode.Unknown;
            }
            return amazonServiceExceptionCode;
        }
    }
}
