/*
 * Creates a new S3 get-object response helper on every call and keeps no state between calls.
 */
namespace jalridex.mdcs.api.gateway
{
    internal sealed class AmazonResponseHelperFactory : IAmazonResponseHelperFactory
    {
        public IAmazonS3GetObjectResponseHelper CreateGetObjectResponseHelper()
        {
            return new AmazonS3GetObjectResponseHelper();
        }
    }
}
