using Grpc.Core;
using Polly;

namespace jalridex.mdss.grpc.client;

public interface IGrpcApiRetryPolicyFactory
{
    IAsyncPolicy CreateGrpcApiRetryPolicy();
}

/// <summary>
/// Retries calls the agent could not take (unavailable, timed out, out of resources) with
/// exponential waits; service requests wait longer and retry more often.
/// </summary>
public sealed class GrpcApiRetryPolicyFactory : IGrpcApiRetryPolicyFactory
{
    private static readonly StatusCode[] TransientStatusCodes = [StatusCode.Unavailable, StatusCode.DeadlineExceeded, StatusCode.ResourceExhausted];
    private readonly bool _isServiceRequest;

    public GrpcApiRetryPolicyFactory(bool isServiceRequest = false)
    {
        _isServiceRequest = isServiceRequest;
    }

    public IAsyncPolicy CreateGrpcApiRetryPolicy() =>
        Policy.Handle<RpcException>(e => TransientStatusCodes.Contains(e.StatusCode))
              .WaitAndRetryAsync(_isServiceRequest ? 5 : 2, attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)));
}
