/*
 * Strips the double quotes around S3 ETag values, for listed objects and for copy responses alike.
 */
using Amazon.S3.Model;

namespace jalridex.mdcs.amazon
{
    public static class S3ObjectExtensions
    {
        public static string TrimmedETag(this S3Object s3Object) => s3Object.ETag.Trim('"');

        public static string TrimmedETag(this CopyObjectResponse copyObjectResponse) => copyObjectResponse.ETag.Trim('"');
    }
}
