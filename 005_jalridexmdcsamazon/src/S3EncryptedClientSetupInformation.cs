/*
 * Internal record that adds SDK EncryptionMaterialsV2 to the S3 setup information, passing its
 * credentials message to the base record.
 */
using Amazon.Extensions.S3.Encryption;

namespace jalridex.mdcs.amazon;

internal sealed record S3EncryptedClientSetupInformation(AmazonSdkCredentialsMessage CredentialsMessage, EncryptionMaterialsV2 EncryptionMaterialsV2) : S3ClientSetupInformation(CredentialsMessage);
