/*
 * Declares a contract that builds a Share from gRPC credential and source messages.
 */
using Microsoft.Extensions.DependencyInjection;
using Share = jalridex.mdss.grpc.client.Share;

namespace jalridex.mdss.grpc.client;

public interface IStorageToShareConverter
{
    Share ConvertToShare(GrpcCredentialsMessage credentialsMessage, GrpcSourceMessage sourceMessage);
}
