// Stands in for AWSSDK.SecretsManager's GetSecretValue request and response models.
using Amazon.Runtime;

namespace Amazon.SecretsManager.Model;

public class GetSecretValueRequest : AmazonWebServiceRequest
{
    public string? SecretId { get; set; }
    public string? VersionId { get; set; }
    public string? VersionStage { get; set; }
}

/// <summary>
/// Unlike the SDK's response, this one has no SecretBinary, VersionStages or CreatedDate.
/// </summary>
public class GetSecretValueResponse : AmazonWebServiceResponse
{
    public string? ARN { get; set; }
    public string? Name { get; set; }
    public string? VersionId { get; set; }
    public string? SecretString { get; set; }
}
