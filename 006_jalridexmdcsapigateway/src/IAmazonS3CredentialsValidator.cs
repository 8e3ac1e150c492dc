/*
 * Takes an IAM-role flag and an access key pair, and returns a boolean credential check.
 */
namespace jalridex.mdcs.api.gateway
{
    internal interface IAmazonS3CredentialsValidator
    {
        bool AreCredentialsInvalid(bool useIamRole, string accessKeyId, string secretAccessKey);
    }
}
