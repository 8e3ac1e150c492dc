/*
 * Renders an EventBridge connection as a Terraform resource block with API-key authorization,
 * nesting an api_key block inside auth_parameters inside the resource. The extra spaces before
 * nested lines only indent the output, and the opened blocks are closed in reverse order at the
 * end.
 */
using System.Text;

namespace jalridex.mdcs.terraform;

internal sealed class ApiDestinationConnection : IApiDestinationConnectionTerraformResource
{
    internal const string ApiKeyTag = "ApiKey";

    private const string Resource = "aws_cloudwatch_event_connection";
    public string Name { get; init; } = null!;

    public string AuthorizationType { get; init; } = null!;

    public KeyValuePair<string, string> ApiKey { get; init; }

    /// <summary>
    /// Yields aws_cloudwatch_event_connection.{Name}.arn through the shared extension.
    /// </summary>
    public string GetArnPlaceholder() => this.GetResourceArn(Resource);

    public override string ToString()
    {
        var resource = new StringBuilder();
        // Resource header
        resource.AddResourceHeaderAndName(Resource, Name);
        resource.AddTerraformStringProperty(
            new KeyValuePair<string, string>("authorization_type", AuthorizationType));
        resource.Append(' ');
        resource.AppendLine("auth_parameters {");
        resource.Append("  ");
        resource.AppendLine("api_key {");
        resource.Append("   ");
        resource.AddTerraformStringProperty(new KeyValuePair<string, string>("key", ApiKey.Key));
        resource.Append("   ");
        // The key's value is written unquoted, so it must already be a valid Terraform expression,
        // such as a variable reference, rather than plain text.
        resource.AddTerraformStringProperty(new KeyValuePair<string, string>("value", ApiKey.Value),
                                            true);
        resource.AppendLine("  }");
        resource.AppendLine(" }");
        resource.AppendLine("}");
        return resource.ToString();
    }
}
