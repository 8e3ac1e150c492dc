// Stands in for Amazon.Extensions.S3.Encryption's configuration types and the KMS encryption materials.
using Amazon.Extensions.S3.Encryption.Primitives;
using Amazon.KeyManagementService;
using Amazon.S3;

namespace Amazon.Extensions.S3.Encryption
{
    public enum SecurityProfile { V2, V2AndLegacy }

    public enum CommitmentPolicy { ForbidEncryptAllowDecrypt, RequireEncryptAllowDecrypt, RequireEncryptRequireDecrypt }

    public enum ContentEncryptionAlgorithm { AesGcm, AesGcmWithCommitment }

    public enum CryptoStorageMode { InstructionFile, ObjectMetadata }

    public class AmazonS3CryptoConfigurationV2 : AmazonS3Config
    {
        public AmazonS3CryptoConfigurationV2(SecurityProfile securityProfile, CommitmentPolicy commitmentPolicy,
            ContentEncryptionAlgorithm contentEncryptionAlgorithm)
        {
            SecurityProfile = securityProfile;
            CommitmentPolicy = commitmentPolicy;
            ContentEncryptionAlgorithm = contentEncryptionAlgorithm;
        }

        public SecurityProfile SecurityProfile { get; set; }
        public CommitmentPolicy CommitmentPolicy { get; set; }
        public ContentEncryptionAlgorithm ContentEncryptionAlgorithm { get; set; }
        public CryptoStorageMode StorageMode { get; set; } = CryptoStorageMode.ObjectMetadata;
        public AmazonKeyManagementServiceConfig? KmsConfig { get; set; }
    }

    public class EncryptionMaterialsV2
    {
        public EncryptionMaterialsV2(string kmsKeyId, KmsType kmsType, Dictionary<string, string> encryptionContext)
        {
            KMSKeyID = kmsKeyId;
            KmsType = kmsType;
            EncryptionContext = encryptionContext ?? new Dictionary<string, string>();
        }

        public string KMSKeyID { get; }
        public KmsType KmsType { get; }
        public Dictionary<string, string> EncryptionContext { get; }
    }
}

namespace Amazon.Extensions.S3.Encryption.Primitives
{
    public enum KmsType { KmsContext }
}
