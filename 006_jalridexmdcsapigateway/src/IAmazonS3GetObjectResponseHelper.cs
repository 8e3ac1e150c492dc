/*
 * Inspects an S3 GetObjectResponse and answers whether it represents a folder.
 */
using Amazon.S3.Model;

namespace jalridex.mdcs.api.gateway
{
    internal interface IAmazonS3GetObjectResponseHelper
    {
        bool IsObjectFolder(GetObjectResponse getObjectResponse);
    }
}
