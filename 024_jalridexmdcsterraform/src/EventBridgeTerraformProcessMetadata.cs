/*
 * Carries the AWS region, credentials, bucket, API settings and IAM flag. Because it is a
 * ProcessMetadata, it can be attached to a TerraformScript.
 */
namespace jalridex.mdcs.terraform;

public class EventBridgeTerraformProcessMetadata : ProcessMetadata
{
    public string? Region { get; init; }
    public string? AccessKey { get; init; }
    public string? SecretKey { get; init; }
    public string? BucketName { get; init; }
    public string? ApiValue { get; init; }
    public string? ApiEndpoint { get; init; }
    public bool UseIamRole { get; init; }
}
