/*
 * Renders an EventBridge API destination as a Terraform resource block and supplies the expression
 * other blocks use to reference its ARN. ToString writes the header and name line, then one
 * property per line, each after a single space so the block body is indented, and closes with a
 * brace.
 */
using System.Text;

namespace jalridex.mdcs.terraform;

internal sealed class ApiDestination : IApiDestinationTerraformResource
{
    private const string Resource = "aws_cloudwatch_event_api_destination";

    public string Name { get; init; } = null!;
    public string InvocationEndPoint { get; init; } = null!;
    public string HttpMethod { get; init; } = null!;
    public int InvocationRateLimitPerSecond { get; init; }
    public string ConnectionArn { get; init; } = null!;

    public override string ToString()
    {
        var resource = new StringBuilder();
        // Resource header
        resource.AddResourceHeaderAndName(Resource, Name);
        resource.AddTerraformStringProperty(
            new KeyValuePair<string, string>("invocation_endpoint", InvocationEndPoint));
        resource.Append(' ');
        resource.AddTerraformStringProperty(new KeyValuePair<string, string>("http_method",
                                                HttpMethod));
        resource.Append(' ');
        resource.AddTerraformNumberProperty(
            new KeyValuePair<string, int>("invocation_rate_limit_per_second",
                InvocationRateLimitPerSecond));
        resource.Append(' ');
        // Passing true leaves the value unquoted, so a reference expression such as a connection's
        // ARN placeholder stays a Terraform expression instead of a string literal.
        resource.AddTerraformStringProperty(new KeyValuePair<string, string>("connection_arn",
                                                ConnectionArn),
                                            true);
        resource.AppendLine("}");
        return resource.ToString();
    }

    /// <summary>
    /// For Name "orders" this yields aws_cloudwatch_event_api_destination.orders.arn, the same form
    /// GetResourceArn builds.
    /// </summary>
    public string GetArnPlaceholder() => "aws_cloudwatch_event_api_destination." + Name + ".arn";
}
