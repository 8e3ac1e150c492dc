namespace jalridex.mdss.grpc.client;

/// <summary>
/// Which downloader service a gRPC download goes to.
/// </summary>
public enum GrpcClientType
{
    Smb,
    Sftp,
    Nfs,
    Custom
}
