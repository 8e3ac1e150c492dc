// Stands in for Amazon.Extensions.S3.Encryption's AmazonS3EncryptionClientV2 (KMS materials only): PutObject encrypts
// the body with a fresh AES-256-GCM data key that KMS generates under the materials' key and context; GetObject reads
// the envelope (object metadata, else the "<key>.instruction" object), has KMS decrypt the data key and decrypts the body.
using System.Security.Cryptography;
using System.Text.Json;
using Amazon.KeyManagementService;
using Amazon.KeyManagementService.Model;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

namespace Amazon.Extensions.S3.Encryption;

public class AmazonS3EncryptionClientV2 : AmazonS3Client
{
    private const string CekAlgorithm = "AES/GCM/NoPadding";
    private const int TagBytes = 16;
    private readonly AmazonS3CryptoConfigurationV2 _config;
    private readonly EncryptionMaterialsV2 _materials;
    private readonly AmazonKeyManagementServiceClient _kms;

    public AmazonS3EncryptionClientV2(AmazonS3CryptoConfigurationV2 config, EncryptionMaterialsV2 materials) : base(config)
    {
        (_config, _materials) = (config, materials);
        _kms = new AmazonKeyManagementServiceClient(KmsConfig(config));
    }

    public AmazonS3EncryptionClientV2(AWSCredentials credentials, AmazonS3CryptoConfigurationV2 config, EncryptionMaterialsV2 materials)
        : base(credentials, config)
    {
        (_config, _materials) = (config, materials);
        _kms = new AmazonKeyManagementServiceClient(credentials, KmsConfig(config));
    }

    private static AmazonKeyManagementServiceConfig KmsConfig(AmazonS3CryptoConfigurationV2 config) =>
        config.KmsConfig ?? new AmazonKeyManagementServiceConfig { RegionEndpoint = config.RegionEndpoint };

    public override async Task<PutObjectResponse> PutObjectAsync(PutObjectRequest request, CancellationToken cancellationToken = default)
    {
        var plain = await ReadBody(request, cancellationToken).ConfigureAwait(false);
        var context = new Dictionary<string, string>(_materials.EncryptionContext) { ["aws:x-amz-cek-alg"] = CekAlgorithm };
        var dataKey = await _kms.GenerateDataKeyAsync(new GenerateDataKeyRequest
        {
            KeyId = _materials.KMSKeyID, KeySpec = DataKeySpec.AES_256, EncryptionContext = context
        }, cancellationToken).ConfigureAwait(false);

        var iv = RandomNumberGenerator.GetBytes(12);
        var cipher = new byte[plain.Length + TagBytes];
        using (var aes = new AesGcm(dataKey.Plaintext.ToArray(), TagBytes))
            aes.Encrypt(iv, plain, cipher.AsSpan(0, plain.Length), cipher.AsSpan(plain.Length));

        var envelope = new Dictionary<string, string>
        {
            ["x-amz-key-v2"] = Convert.ToBase64String(dataKey.CiphertextBlob.ToArray()),
            ["x-amz-iv"] = Convert.ToBase64String(iv),
            ["x-amz-cek-alg"] = CekAlgorithm,
            ["x-amz-wrap-alg"] = "kms+context",
            ["x-amz-tag-len"] = "128",
            ["x-amz-matdesc"] = JsonSerializer.Serialize(context),
            ["x-amz-unencrypted-content-length"] = plain.Length.ToString()
        };
        if (_config.StorageMode == CryptoStorageMode.InstructionFile)
            await base.PutObjectAsync(new PutObjectRequest
            {
                BucketName = request.BucketName, Key = request.Key + ".instruction", ContentBody = JsonSerializer.Serialize(envelope)
            }, cancellationToken).ConfigureAwait(false);
        else
            foreach (var (name, value) in envelope) request.Metadata.Add(name, value);

        request.ContentBody = null;
        request.FilePath = null;
        request.InputStream = new MemoryStream(cipher);
        return await base.PutObjectAsync(request, cancellationToken).ConfigureAwait(false);
    }

    public override async Task<GetObjectResponse> GetObjectAsync(GetObjectRequest request, CancellationToken cancellationToken = default)
    {
        var response = await base.GetObjectAsync(request, cancellationToken).ConfigureAwait(false);
        // Only v2 envelopes are read: metadata without x-amz-key-v2 always falls back to the
        // instruction file. Legacy x-amz-key envelopes, which the library can decrypt under its
        // V2AndLegacy security profile, are not handled by this stub.
        var envelope = response.Metadata.Keys.Contains("x-amz-meta-x-amz-key-v2")
            ? response.Metadata.Keys.ToDictionary(k => k["x-amz-meta-".Length..], k => response.Metadata[k])
            : await ReadInstructionFile(request, cancellationToken).ConfigureAwait(false);

        var context = JsonSerializer.Deserialize<Dictionary<string, string>>(envelope["x-amz-matdesc"])!;
        var dataKey = await _kms.DecryptAsync(new DecryptRequest
        {
            CiphertextBlob = new MemoryStream(Convert.FromBase64String(envelope["x-amz-key-v2"])), EncryptionContext = context
        }, cancellationToken).ConfigureAwait(false);

        byte[] cipher;
        await using (var body = response.ResponseStream)
        {
            using var buffer = new MemoryStream();
            await body.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);
            cipher = buffer.ToArray();
        }
        var plain = new byte[cipher.Length - TagBytes];
        using (var aes = new AesGcm(dataKey.Plaintext.ToArray(), TagBytes))
            aes.Decrypt(Convert.FromBase64String(envelope["x-amz-iv"]), cipher.AsSpan(0, plain.Length), cipher.AsSpan(plain.Length), plain);

        response.ResponseStream = new MemoryStream(plain);
        response.ContentLength = plain.Length;
        return response;
    }

    private async Task<Dictionary<string, string>> ReadInstructionFile(GetObjectRequest request, CancellationToken cancellationToken)
    {
        using var instruction = await base.GetObjectAsync(
            new GetObjectRequest { BucketName = request.BucketName, Key = request.Key + ".instruction" }, cancellationToken).ConfigureAwait(false);
        return (await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(instruction.ResponseStream, cancellationToken: cancellationToken)
            .ConfigureAwait(false))!;
    }

    private static async Task<byte[]> ReadBody(PutObjectRequest request, CancellationToken cancellationToken)
    {
        if (request.InputStream != null)
        {
            using var buffer = new MemoryStream();
            await request.InputStream.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);
            return buffer.ToArray();
        }
        if (request.FilePath != null) return await File.ReadAllBytesAsync(request.FilePath, cancellationToken).ConfigureAwait(false);
        return System.Text.Encoding.UTF8.GetBytes(request.ContentBody ?? string.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) _kms.Dispose();
        base.Dispose(disposing);
    }
}
