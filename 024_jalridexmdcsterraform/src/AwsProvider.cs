/*
 * Renders the Terraform aws provider block for one of two credential modes chosen by the
 * constructor. The key-pair constructor leaves the IAM flag false, so ToString writes access_key
 * and secret_key. The IAM constructor writes an assume_role block only when a non-blank role ARN
 * is given. Region is always written and must be set through its initializer.
 */
using System.Text;

namespace jalridex.mdcs.terraform;

internal sealed class AwsProvider : ITerraformProvider
{
    private readonly string? _accessKey;
    private readonly string? _secretKey;
    private readonly bool _useIamRole;
    private readonly string? _assumeRoleArn;

    internal string Region { get; init; } = null!;

    public AwsProvider(string accessKey, string secretKey)
    {
        _accessKey = accessKey;
        _secretKey = secretKey;
    }

    public AwsProvider(bool useIamRole, string? assumeRoleArn)
    {
        _assumeRoleArn = assumeRoleArn;
        _useIamRole = useIamRole;
    }

    public override string ToString()
    {
        var provider = new StringBuilder();
        provider.AppendLine("provider \"aws\" {")
                .Append(" region = ")
                .AppendLine($"\"{Region}\"");
        // With the IAM flag set and a null or blank ARN, neither assume_role nor the keys are
        // written, leaving only the region.
        if (_useIamRole && !string.IsNullOrWhiteSpace(_assumeRoleArn))
        {
            provider.AppendLine(" assume_role {")
                    .Append("  role_arn = \"")
                    .Append(_assumeRoleArn)
                    .AppendLine("\"")
                    .AppendLine(" }");
        }

        if (!_useIamRole)
        {
            provider.Append(" access_key = ")
                    .AppendLine(_accessKey)
                    .Append(" secret_key = ")
                    .AppendLine(_secretKey);
        }

        return provider.AppendLine("}").ToString();
    }
}
