using Amazon.S3.Model;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class AmazonS3GetObjectResponseHelper : IAmazonS3GetObjectResponseHelper
    {
        /// <summary>
        /// S3 has no folders; a "folder" is an empty object whose key ends with a slash.
        /// </summary>
        public bool IsObjectFolder(GetObjectResponse getObjectResponse) =>
            getObjectResponse.Key.EndsWith('/') && getObjectResponse.ContentLength == 0;
    }
}
