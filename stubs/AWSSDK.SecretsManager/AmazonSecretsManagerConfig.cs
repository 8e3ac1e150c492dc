// Stands in for AWSSDK.SecretsManager's AmazonSecretsManagerConfig: region or ServiceURL of the Secrets Manager endpoint.
using Amazon.Runtime;

namespace Amazon.SecretsManager;

public class AmazonSecretsManagerConfig : ClientConfig
{
    public override string RegionEndpointServiceName => "secretsmanager";
    public override string ServiceVersion => "2017-10-17";
    public override string UserAgent => "aws-sdk-dotnet-secretsmanager-stand-in";
}
