/*
 * Chooses the IObjectDownloader for a request from its Protocol. For SDK and gRPC requests it also
 * reads a numeric Protocol field inside the JSON DownloadObjectConfiguration. Cloud Azure, Rest
 * and Cloudflare share the REST downloader, and Token uses the network-credentials REST variant.
 * gRPC maps the inner code to a client type for ObjectDownloaderGrpc, and SDK maps it to the AWS,
 * FTP or Oracle downloader. The injected factories are only passed on to the downloader built for
 * each call, and unknown codes throw ArgumentOutOfRangeException.
 */
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using jalridex.mdss.oracle;

using System;
using System.Net.Http;

using static jalridex.mdcs.common.JsonParser<jalridex.mdcs.common.SdkDownloadObjectConfiguration>;

namespace jalridex.mdss.downloader
{
    public sealed class ObjectDownloaderFactory : IObjectDownloaderFactory
    {
        private readonly IHttpClientFactory _restClientFactory;
        private readonly IGrpcDownloaderFactory _grpcDownloadFactory;
        private readonly IAmazonClientFactory _amazonClientFactory;
        private readonly IFtpServiceFactory _ftpServiceFactory;
        private readonly IOracleServiceClientFactory _oracleServiceClientFactory;
        private readonly IFileApi _fileApi;

        public ObjectDownloaderFactory(
            IHttpClientFactory restClientFactory,
            IGrpcDownloaderFactory grpcDownloadFactory,
            IAmazonClientFactory amazonClientFactory,
            IFtpServiceFactory ftpServiceFactory,
            IOracleServiceClientFactory oracleServiceClientFactory,
            IFileApi fileApi)
        {
            _restClientFactory = restClientFactory;
            _grpcDownloadFactory = grpcDownloadFactory;
            _amazonClientFactory = amazonClientFactory;
            _ftpServiceFactory = ftpServiceFactory;
            _oracleServiceClientFactory = oracleServiceClientFactory;
            _fileApi = fileApi;

        }

        /// <summary>
        /// A new downloader is created on every call; no instance is kept between calls.
        /// </summary>
        public IObjectDownloader CreateObjectDownloader(DownloadObjectInformation downloadObjectInformation) =>
            downloadObjectInformation.Protocol switch
            {
                DownloadProtocol.CloudAzure => new ObjectDownloaderRest(_restClientFactory),                                                           // compatible protocol
                DownloadProtocol.Rest       => new ObjectDownloaderRest(_restClientFactory),
                DownloadProtocol.Sdk        => EnsureValidDownloadObjectConfiguration(downloadObjectInformation,
                                                                                       _amazonClientFactory,
                                                                                       _fileApi,
                                                                                       _ftpServiceFactory,
                                                                                       _oracleServiceClientFactory),
                DownloadProtocol.Grpc       => GetGrpcObjectDownloader(downloadObjectInformation),
                DownloadProtocol.Cloudflare => new ObjectDownloaderRest(_restClientFactory),                                                           // compatible protocol
                DownloadProtocol.Token      => new ObjectDownloaderRestNetworkCredentials(_restClientFactory),                                         // compatible protocol
                _                           => throw new ArgumentOutOfRangeException($"Unexpected protocol type: {downloadObjectInformation.Protocol}")
            };

        /// <summary>
        /// Shared numeric codes for the inner Protocol field. The gRPC path accepts 0, 8, 9 and
        /// 1000, and the SDK path accepts 3, 12 and 13, so a code valid for one path throws on the
        /// other.
        /// </summary>
        private enum InternalDownloaderType
        {
            Smb = 0,
            AwsSdk = 3,
            Sftp = 8,
            Nfs = 9,
            Ftp = 12,
            OracleSdk = 13,
            Custom = 1000
        }

        /// <summary>
        /// Reads the property named Protocol directly from the JSON element, which matches names
        /// case-sensitively, and requires a 32-bit integer value. For example, {"Protocol": 8}
        /// yields an Sftp client, while a missing configuration, a missing property or a string
        /// value throws ArgumentNullException.
        /// </summary>
        private ObjectDownloaderGrpc GetGrpcObjectDownloader(DownloadObjectInformation downloadObjectInformation)
        {
            if (downloadObjectInformation.DownloadObjectConfiguration is null ||
                !downloadObjectInformation.DownloadObjectConfiguration.Value.TryGetProperty(nameof(GrpcDownloadObjectInformation.Protocol), out var protocol) ||
                !protocol.TryGetInt32(out var protocolAsInt32))
            {
                throw new ArgumentNullException(nameof(downloadObjectInformation));
            }

            return (InternalDownloaderType)protocolAsInt32 switch
            {
                InternalDownloaderType.Smb    => new ObjectDownloaderGrpc(_grpcDownloadFactory, GrpcClientType.Smb),
                InternalDownloaderType.Sftp   => new ObjectDownloaderGrpc(_grpcDownloadFactory, GrpcClientType.Sftp),
                InternalDownloaderType.Nfs    => new ObjectDownloaderGrpc(_grpcDownloadFactory, GrpcClientType.Nfs),
                InternalDownloaderType.Custom => new ObjectDownloaderGrpc(_grpcDownloadFactory, GrpcClientType.Custom),
                _                             => throw new ArgumentOutOfRangeException($"Unexpected protocol: {protocolAsInt32}")
            };

        }

        /// <summary>
        /// Turns the configuration back into JSON text so the shared JsonParser can bind it to
        /// SdkDownloadObjectConfiguration. A null configuration serializes to the text null, and a
        /// null parse result raises JsonException. The parsed Protocol is cast to
        /// InternalDownloaderType without a range check, which leaves unknown values to the switch.
        /// </summary>
        private static IObjectDownloader EnsureValidDownloadObjectConfiguration(DownloadObjectInformation downloadObjectInformation, IAmazonClientFactory amazonClientFactory, IFileApi fileApi, IFtpServiceFactory ftpServiceFactory, IOracleServiceClientFactory oracleServiceClientFactory)
        {
            var serializedDownloadInformation = System.Text.Json.JsonSerializer.Serialize(downloadObjectInformation.DownloadObjectConfiguration);

            var sdkDownloadObjectConfiguration = Deserialize(serializedDownloadInformation);
            if (sdkDownloadObjectConfiguration is null)
            {
                throw new System.Text.Json.JsonException($"An error occurred while serializing {downloadObjectInformation}");
            }

            return GetSdkDownloaderByProtocolType((InternalDownloaderType)sdkDownloadObjectConfiguration.Protocol,
                                                  amazonClientFactory,
                                                  fileApi,
                                                  ftpServiceFactory,
                                                  oracleServiceClientFactory);
        }

        /// <summary>
        /// For example, Protocol 12 gives an FtpObjectDownloader, while 8, although valid on the
        /// gRPC path, throws here.
        /// </summary>
        private static IObjectDownloader GetSdkDownloaderByProtocolType(InternalDownloaderType protocol, IAmazonClientFactory amazonClientFactory, IFileApi fileApi, IFtpServiceFactory ftpServiceFactory, IOracleServiceClientFactory oracleServiceClientFactory) =>
            protocol switch
            {
                InternalDownloaderType.AwsSdk    => new AwsObjectDownloader(amazonClientFactory, fileApi),
                InternalDownloaderType.Ftp       => new FtpObjectDownloader(ftpServiceFactory),
                InternalDownloaderType.OracleSdk => new OracleSdkObjectDownloader(oracleServiceClientFactory),
                _                                => throw new ArgumentOutOfRangeException($"Unexpected protocol type: {protocol}")
            };
    }
}
