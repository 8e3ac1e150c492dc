/*
 * Transport protocol of the collector endpoint: gRPC or HTTP.
 */
namespace jalridex.mdss.core.infrastructure;

public enum OptelCollectorEndpointProtocol
{
    GRPC, HTTP
}
