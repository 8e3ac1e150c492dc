/*
 * Fetches objects through the AWS S3 SDK or over FTP and returns them as StreamContentData. The
 * AWS path parses the credentials and source JSON, then reads the object directly. When
 * client-side encryption is enabled, it first tries a decrypting client whose key material comes
 * from a Secrets Manager secret, and falls back to a plain read if that attempt yields an Error
 * result. Decrypted objects with no stored plaintext length are spooled to a temporary file to
 * learn their size. S3 service errors surface as DownloadObjectException, while the FTP path logs
 * any failure and returns an Error result instead of throwing.
 */
using Amazon;
using Amazon.Extensions.S3.Encryption;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;

using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using static jalridex.mdcs.common.JsonParser<jalridex.mdcs.amazon.AmazonSdkCredentialsMessage>;

namespace jalridex.mdss.downloader
{
    internal sealed class AwsObjectDownloader : IObjectDownloader
    {
        private readonly IAmazonClientFactory _amazonClientFactory;
        private readonly IFileApi _fileApi;

        public AwsObjectDownloader(IAmazonClientFactory amazonClientFactory, IFileApi fileApi)
        {
            _amazonClientFactory = amazonClientFactory;
            _fileApi = fileApi;
        }

        /// <summary>
        /// Expects an AmazonSdkDownloadObjectInformation, and any other subtype fails the cast
        /// before the try. Parse failures throw ArgumentException, which the catch does not handle,
        /// so only AmazonServiceException is converted here.
        /// </summary>
        public async Task<ContentData> DownloadObject(DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var awsSdkDownloadObjectInformation = (AmazonSdkDownloadObjectInformation)downloadObjectInformation;

            try
            {
                var amazonSdkCredentialsMessage = Deserialize(awsSdkDownloadObjectInformation.Credentials)
                                                  ?? throw new ArgumentException(nameof(awsSdkDownloadObjectInformation.Credentials));
                var amazonSdkSourceMessage = JsonParser<AmazonSdkSourceMessage>.Deserialize(awsSdkDownloadObjectInformation.Source)
                                             ?? throw new ArgumentException(nameof(awsSdkDownloadObjectInformation.Source));

                if (amazonSdkCredentialsMessage.ClientSideEncryption.Enabled is false)
                {
                    Serilog.Log.Debug("Client side encryption is not enabled for processing file {Object}",
                                      awsSdkDownloadObjectInformation.Key);

                    return await DownloadObject(amazonSdkCredentialsMessage, amazonSdkSourceMessage, awsSdkDownloadObjectInformation, cancellationToken);
                }

                Serilog.Log.Debug("Client side encryption is enabled for processing file {Object}",
                                  awsSdkDownloadObjectInformation.Key);

                var contentData =
                    await DownloadClientSideEncryptedObject(amazonSdkCredentialsMessage, amazonSdkSourceMessage, awsSdkDownloadObjectInformation, cancellationToken);

                // An Error result comes only from an AmazonServiceException during the decrypting
                // GetObject. Failures while building that client, such as a Secrets Manager error,
                // are thrown before its try and reach the catch below instead of falling back.
                if (contentData.ObjectContentDataStatus is ObjectContentDataStatus.Valid)
                {
                    return contentData;
                }

                Serilog.Log.Debug("Fallback to client side encryption is not enabled for processing file {Object}",
                                  awsSdkDownloadObjectInformation.Key);

                // The fallback reads the same bucket and key with the plain client, so the object
                // bytes come back as stored, without client-side decryption.
                return await DownloadObject(amazonSdkCredentialsMessage, amazonSdkSourceMessage, awsSdkDownloadObjectInformation, cancellationToken);
            }
            catch (AmazonServiceException e)
            {
                // Only a 503 with a download configuration gets the vendor-specific message; every
                // other service error is wrapped unchanged at the end.
                if (e.StatusCode is HttpStatusCode.ServiceUnavailable && downloadObjectInformation.DownloadObjectConfiguration is not null)
                {
                    SdkDownloadObjectConfiguration? sdkDownloadObjectConfiguration = JsonParser<SdkDownloadObjectConfiguration>.Deserialize(downloadObjectInformation.DownloadObjectConfiguration.Value);
                    // When the configuration has no VendorType, the message names AmazonS3. A code
                    // such as 13 prints as Wasabi, and a number outside the enum prints as its
                    // digits.
                    if (sdkDownloadObjectConfiguration?.VendorType is not null)
                    {
                        // The doubled braces leave a literal {ObjectKey} placeholder for Serilog
                        // to fill with the key, while the thrown message embeds the key text
                        // directly.
                        string message = $"{((VendorType)sdkDownloadObjectConfiguration.VendorType!).ToString()}" +
                            $" service is temporary unavailable, unable to download file with key {{ObjectKey}}";
                        Serilog.Log.Error(e, message, awsSdkDownloadObjectInformation.Key);

                        throw new DownloadObjectException($"{((VendorType)sdkDownloadObjectConfiguration.VendorType!).ToString()}" +
                            $" service is temporary unavailable, unable to download file with key {awsSdkDownloadObjectInformation.Key}");
                    }
                    else
                    {
                        string message = $"{VendorType.AmazonS3}" +
                            $" service is temporary unavailable, unable to download file with key {{ObjectKey}}";
                        Serilog.Log.Error(e, message, awsSdkDownloadObjectInformation.Key);

                        throw new DownloadObjectException($"{VendorType.AmazonS3}" +
                           $" service is temporary unavailable, unable to download file with key {awsSdkDownloadObjectInformation.Key}");
                    }
                }
                
                throw new DownloadObjectException(e);
            }
        }

        /// <summary>
        /// Returns an Error result instead of throwing when the decrypting read fails with a
        /// service error, which lets the caller fall back to a plain read.
        /// </summary>
        private async Task<ContentData> DownloadClientSideEncryptedObject(
            AmazonSdkCredentialsMessage amazonSdkCredentialsMessage,
            AmazonSdkSourceMessage amazonSdkSourceMessage,
            AmazonSdkDownloadObjectInformation awsSdkDownloadObjectInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var s3Client = await ConfigureAmazonS3EncryptionClientV2(amazonSdkCredentialsMessage, cancellationToken);

            try
            {
                var getObjectResponse = await s3Client.GetObjectAsync(new GetObjectRequest
                    {
                        BucketName = amazonSdkSourceMessage.BucketName,
                        Key = awsSdkDownloadObjectInformation.Key
                    },
                    cancellationToken);

                // If the object carries the plaintext length in its metadata, the response stream
                // is returned as it is, with that length. A non-numeric value makes long.Parse
                // throw out of this method, since only AmazonServiceException is caught.
                if (getObjectResponse.Metadata.Keys.Contains("x-amz-meta-x-amz-unencrypted-content-length"))
                {
                    return new StreamContentData
                    {
                        Content = getObjectResponse.ResponseStream,
                        Length = long.Parse(getObjectResponse.Metadata["x-amz-meta-x-amz-unencrypted-content-length"]),
                        ObjectContentDataStatus = ObjectContentDataStatus.Valid
                    };
                }

                // Without that metadata the decrypted size is unknown, so the whole body is copied
                // to a temporary file and the file stream's length is used.
                var responseFileStream = await ConvertToFileStream(getObjectResponse, cancellationToken);

                return new StreamContentData
                {
                    Content = responseFileStream,
                    Length = responseFileStream.Length,
                    ObjectContentDataStatus = ObjectContentDataStatus.Valid
                };
            }
            catch (AmazonServiceException e)
            {
                Serilog.Log.Warning(e, "An error has occurred during file decrypting, fallback to file download");
                return StreamContentData.GetInvalidStreamContentData(e);
            }
        }

        /// <summary>
        /// Creates a temp file, copies the full response into a read-write stream over it and
        /// returns that stream, which the caller then reads and disposes through the
        /// StreamContentData.
        /// </summary>
        private async Task<Stream> ConvertToFileStream(StreamResponse downloadResponse, CancellationToken cancellationToken)
        {
            var tempObject = _fileApi.CreateTempFile();
            var tempUploadObjectStream = _fileApi.CreateRemovableFileStream(tempObject, FileMode.Open, FileAccess.ReadWrite);

            await downloadResponse.ResponseStream.CopyToAsync(tempUploadObjectStream, cancellationToken);
            // CopyToAsync leaves the position at the end of the copied data, so the position is
            // reset before the stream is handed out to be read.
            tempUploadObjectStream.ResetPosition();

            Serilog.Log.Logger
                .TempFileCreated(tempObject, tempUploadObjectStream.Length, true, "Download client-side encrypted file");

            return tempUploadObjectStream;
        }

        /// <summary>
        /// Plain read with the regular S3 client; the reported length is the response
        /// ContentLength, the size of the object as stored.
        /// </summary>
        private async Task<ContentData> DownloadObject(
            AmazonSdkCredentialsMessage amazonSdkCredentialsMessage,
            AmazonSdkSourceMessage amazonSdkSourceMessage,
            AmazonSdkDownloadObjectInformation awsSdkDownloadObjectInformation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var s3Client = await ConfigureAmazonS3Client(amazonSdkCredentialsMessage, cancellationToken);

            Serilog.Log.Debug($"Request {nameof(s3Client.GetObjectAsync)} started of object {{Object}}", awsSdkDownloadObjectInformation.Key);
            var response = await s3Client.GetObjectAsync(new GetObjectRequest
                                                         {
                                                             BucketName = amazonSdkSourceMessage.BucketName,
                                                             Key = awsSdkDownloadObjectInformation.Key
                                                         },
                                                         cancellationToken);

            return new StreamContentData
            {
                Content = response.ResponseStream,
                Length = response.ContentLength,
                ObjectContentDataStatus = ObjectContentDataStatus.Valid
            };
        }

        /// <summary>
        /// Builds the decrypting client in two steps. A Secrets Manager client made from the same
        /// credentials fetches the secret named in ClientSideEncryption.SecretStore, and the
        /// factory then creates the encryption client with materials built from that secret.
        /// </summary>
        private async Task<AmazonS3EncryptionClientV2> ConfigureAmazonS3EncryptionClientV2(
            AmazonSdkCredentialsMessage amazonSdkCredentialsMessage,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var amazonSecretsManager = await _amazonClientFactory.CreateAmazonSecretsManager(amazonSdkCredentialsMessage, cancellationToken);
            var secretsResponse = await amazonSecretsManager.GetSecretValueAsync(new()
                                                                                 {
                                                                                     SecretId =
                                                                                         amazonSdkCredentialsMessage.ClientSideEncryption
                                                                                             .SecretStore.Name
                                                                                 },
                                                                                 cancellationToken);

            // The secret string is used as the KMS key id, with an empty context dictionary and the
            // default KMS type.
            var encryptionMaterials =
                new jalridex.mdcs.amazon.EncryptionMaterials(secretsResponse.SecretString, new Dictionary<string, string>());

            return await _amazonClientFactory.CreateAmazonEncryptionClientV2(amazonSdkCredentialsMessage, encryptionMaterials, cancellationToken);
        }

        private async Task<AmazonS3Client> ConfigureAmazonS3Client(AmazonSdkCredentialsMessage amazonSdkCredentialsMessage, CancellationToken cancellationToken) =>
            _amazonClientFactory.CreateAmazonS3Client(amazonSdkCredentialsMessage, cancellationToken);

        /// <summary>
        /// Numeric vendor codes read from SdkDownloadObjectConfiguration.VendorType. They serve
        /// only to name the vendor in the service-unavailable messages.
        /// </summary>
        private enum VendorType
        {
            AmazonS3 = 0,
            S3Compatible = 6,
            Wasabi = 13,
            OracleCloud = 14,
            Cubbit = 16,
            ScalityRing = 22
        }
    }

    public class FtpObjectDownloader : IObjectDownloader
    {
        private readonly IFtpServiceFactory _ftpServiceFactory;

        public FtpObjectDownloader(IFtpServiceFactory ftpServiceFactory)
        {
            _ftpServiceFactory = ftpServiceFactory ?? throw new ArgumentNullException(nameof(ftpServiceFactory));
        }

        /// <summary>
        /// Unlike the AWS path, every failure inside the try is logged and returned as an Error
        /// result, including cancellation during the download. Only the initial cancellation check
        /// and the cast can throw out of this method.
        /// </summary>
        public async Task<ContentData> DownloadObject(DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var ftpInfo = (FtpDownloadObjectInformation)downloadObjectInformation;

            try
            {
                var credentialsMessage = JsonParser<FtpCredentialsMessage>.Deserialize(ftpInfo.Credentials)
                                         ?? throw new ArgumentException(nameof(ftpInfo.Credentials));
                var sourceMessage = JsonParser<FtpSourceMessage>.Deserialize(ftpInfo.Source)
                                    ?? throw new ArgumentException(nameof(ftpInfo.Source));

                // A new FTP service is built on each call from the host, port, user and secret in
                // the credentials message.
                var content = await _ftpServiceFactory
                                    .CreateFtpService(credentialsMessage.Host, credentialsMessage.Port, credentialsMessage.User, credentialsMessage.Secret)
                                    .Download(ftpInfo.FilePath, cancellationToken);

                // A positive length from the request is trusted; otherwise a seekable stream
                // supplies it. For example, a requested 0 with a seekable 2048-byte stream gives
                // 2048, while a non-seekable stream keeps 0.
                var length = downloadObjectInformation.Length;
                if (length <= 0 && content.CanSeek)
                {
                    length = content.Length;
                }

                return new StreamContentData
                {
                    Content = content,
                    Length = length,
                    ObjectContentDataStatus = ObjectContentDataStatus.Valid
                };
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "({LibraryName}) FTP download failed for {Path}", LoggerName.DownloaderLibraryName, ftpInfo.FilePath);
                return StreamContentData.GetInvalidStreamContentData(ex);
            }
        }
    }
}
