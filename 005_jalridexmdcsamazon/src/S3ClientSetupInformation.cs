/*
 * Record that carries only the credentials message used to set up an S3 client.
 */
namespace jalridex.mdcs.amazon;

public record S3ClientSetupInformation(AmazonSdkCredentialsMessage CredentialsMessage);
