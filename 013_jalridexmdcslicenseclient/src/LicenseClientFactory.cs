using Grpc.Net.Client;
using System;

namespace jalridex.mdcs.license.client
{
    public sealed class LicenseClientFactory : ILicenseClientFactory
    {
        private const string LicensingServiceUrlEnvVarName = "LICENSINGSERVICE_URL";
        private const string LicensingServicePortEnvVarName = "LICENSINGSERVICE_PORT";
        public Licensing.LicensingClient CreateLicensingClient()
        {
            var grpcChannel = CreateGrpcChannel();

            return new Licensing.LicensingClient(grpcChannel);
        }

        public StorageLicensing.StorageLicensingClient CreateStoragesClient()
        {
            var grpcChannel = CreateGrpcChannel();

            return new StorageLicensing.StorageLicensingClient(grpcChannel);
        }

        private static GrpcChannel CreateGrpcChannel()
        {
            AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2UnencryptedSupport", true);

            var licensingServiceUrl = Environment.GetEnvironmentVariable(LicensingServiceUrlEnvVarName);
            // An unset or empty variable falls back to the default. The URL must hold only the
            // scheme and host, because the port is appended after a colon.
            if (String.IsNullOrEmpty(licensingServiceUrl)) licensingServiceUrl = "http://localhost";

            var licensingServicePort = Environment.GetEnvironmentVariable(LicensingServicePortEnvVarName);
            if (String.IsNullOrEmpty(licensingServicePort)) licensingServicePort = "5000";

            var licensingServiceAddress = $"{licensingServiceUrl}:{licensingServicePort}";
            var grpcChannel = GrpcChannel.ForAddress(licensingServiceAddress);

            return grpcChannel;
        }
    }
}
