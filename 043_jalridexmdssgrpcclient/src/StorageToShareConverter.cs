/*
 * Copies the connection fields of the credentials message and the share path of the source message
 * into a Share. Any null field becomes an empty string, so every Share field is always set.
 */
namespace jalridex.mdss.grpc.client;

public sealed class StorageToShareConverter : IStorageToShareConverter
{
    public Share ConvertToShare(GrpcCredentialsMessage credentialsMessage, GrpcSourceMessage sourceMessage) =>
        new()
        {
            Host = credentialsMessage.Host ?? string.Empty,
            Port = credentialsMessage.Port ?? string.Empty,
            User = credentialsMessage.User ?? string.Empty,
            Secret = credentialsMessage.Secret ?? string.Empty,
            Path = sourceMessage.SharePath ?? string.Empty
        };
}
