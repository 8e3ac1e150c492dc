/*
 * Factory that creates the helper used to inspect S3 GetObject responses.
 */
using Amazon.S3.Model;


namespace jalridex.mdcs.api.gateway
{
    internal interface IAmazonResponseHelperFactory
    {
        IAmazonS3GetObjectResponseHelper CreateGetObjectResponseHelper();
    }
}
