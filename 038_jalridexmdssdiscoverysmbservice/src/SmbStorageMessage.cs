using System.Runtime.Serialization;
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class SmbStorageMessage : StorageMessage
{
    public SmbStorageMessage(string name, ScanConfigMessage scanConfig,
        GrpcSourceMessage grpcSource,
        GrpcCredentialsMessage grpcCredentials)
        : base(name, scanConfig, new StorageTypeMessage(DiscoveryStorageProtocolType.Smb))
    {
        GrpcSource = grpcSource;
        GrpcCredentials = grpcCredentials;
    }

    /// <summary>
    /// Serialized as Source and StorageCredentials. Changing these names changes the serialized
    /// form, while renaming the properties does not.
    /// </summary>
    [DataMember(Name = "Source")]
    public GrpcSourceMessage GrpcSource { get; set; }

    [DataMember(Name = "StorageCredentials")]
    public GrpcCredentialsMessage GrpcCredentials { get; set; }
}
