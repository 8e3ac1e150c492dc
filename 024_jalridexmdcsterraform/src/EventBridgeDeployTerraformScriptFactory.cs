/*
 * Builds one Terraform file that routes the object-created events of an S3 bucket through an
 * EventBridge rule to an API destination. CreateEventBridgeTerraformScript validates the metadata
 * and builds the provider, connection and destination objects. It then concatenates them with the
 * notification, rule, role and target blocks that the private helpers write. The blocks refer to
 * each other by resource names derived from Name, so a renamed resource must be renamed wherever
 * another block refers to it. The variables declared here must match the TF_VAR_ values that
 * TerraformProcess sets when the script runs.
 */
using System.Text;

namespace jalridex.mdcs.terraform;

public interface IEventBridgeDeployTerraformScriptFactory
{
    EventBridgeDeployTerraformScript CreateEventBridgeTerraformScript(EventBridgeTerraformScriptMetadata metadata, bool useIamRole);
}

/// <summary>
/// The HCL that sends the bucket's object-created events through EventBridge to the webhook. The
/// keys and the webhook's API key stay out of it: they come in as the variables access_key,
/// secret_key, region and api_key_value when the script runs.
/// </summary>
public sealed class EventBridgeDeployTerraformScript
{
    private readonly string _script;

    /// <summary>
    /// Internal constructor, so only code in this assembly, such as the factory below, can wrap a
    /// script.
    /// </summary>
    internal EventBridgeDeployTerraformScript(string script) => _script = script;

    public override string ToString() => _script;
}

public sealed class EventBridgeDeployTerraformScriptFactory : IEventBridgeDeployTerraformScriptFactory
{
    /// <summary>
    /// Every resource name is this constant plus a suffix. Target builds its references to the rule
    /// and the role from the same constant, which keeps those names in step.
    /// </summary>
    private const string Name = "mdss-eventbridge";

    public EventBridgeDeployTerraformScript CreateEventBridgeTerraformScript(EventBridgeTerraformScriptMetadata metadata, bool useIamRole)
    {
        try
        {
            // ThrowIfNull throws ArgumentNullException, which derives from ArgumentException. The
            // catch below therefore rewraps a null metadata as well as blank fields.
            ArgumentNullException.ThrowIfNull(metadata);
            ArgumentException.ThrowIfNullOrWhiteSpace(metadata.BucketName);
            ArgumentException.ThrowIfNullOrWhiteSpace(metadata.ApiEndpoint);
            ArgumentException.ThrowIfNullOrWhiteSpace(metadata.Region);
        }
        catch (ArgumentException e)
        {
            throw new ConfigureEventBridgeException("The EventBridge script needs a bucket, a webhook endpoint and a region", e);
        }

        // With an IAM role only region and api_key_value are declared; with keys, access_key and
        // secret_key are declared too. Each name becomes an empty variable block, e.g. variable
        // "region" {}.
        var variables = (useIamRole ? new[] { "region", "api_key_value" } : ["access_key", "secret_key", "region", "api_key_value"])
            .Select(name => $"variable \"{name}\" {{}}\n");
        // The role path builds the provider from AssumeRoleArn. The key path points it at the two
        // key variables instead of literal keys.
        var provider = useIamRole
            ? new AwsProvider(true, metadata.AssumeRoleArn) { Region = metadata.Region }
            : new AwsProvider("var.access_key", "var.secret_key") { Region = metadata.Region };
        // The connection's API key is the var.api_key_value reference, so the key's value appears
        // only at run time.
        var connection = new ApiDestinationConnection
        {
            Name = Name + "-connection", AuthorizationType = "API_KEY",
            ApiKey = new KeyValuePair<string, string>(ApiDestinationConnection.ApiKeyTag, "var.api_key_value")
        };
        // The destination is linked to the connection by the connection's ARN placeholder rather
        // than a literal ARN. Calls are POSTs, limited to 300 per second.
        var destination = new ApiDestination
        {
            Name = Name + "-destination", InvocationEndPoint = metadata.ApiEndpoint, HttpMethod = "POST",
            InvocationRateLimitPerSecond = 300, ConnectionArn = connection.GetArnPlaceholder()
        };

        // StringBuilder.Append(object) appends each part's ToString text. The provider package and
        // the variables come first, then the resources.
        var script = new StringBuilder()
            .Append(new AwsProviderPackage()).Append(string.Concat(variables)).Append(provider)
            .Append(Notification(metadata.BucketName)).Append(connection).Append(destination)
            .Append(Rule(metadata)).Append(Role(destination)).Append(Target(destination));
        return new EventBridgeDeployTerraformScript(script.ToString());
    }

    /// <summary>
    /// Turns on EventBridge delivery for the bucket's S3 notifications; without it the rule below
    /// receives none of the bucket's events.
    /// </summary>
    private static string Notification(string bucketName)
    {
        var resource = new StringBuilder();
        resource.AddResourceHeader("aws_s3_bucket_notification", Name + "-notification");
        resource.Append(' ').AddTerraformStringProperty(new("bucket", bucketName));
        resource.Append(' ').AddTerraformBooleanProperty(new("eventbridge", true));
        return resource.AppendLine("}").ToString();
    }

    private static string Rule(EventBridgeTerraformScriptMetadata metadata)
    {
        // Only a non-blank Prefix narrows the match by key. For example, Prefix "in/" adds object
        // = { key = [{ prefix = "in/" }] } to the detail, while a blank or null Prefix adds
        // nothing and every object in the bucket matches.
        var objectFilter = string.IsNullOrWhiteSpace(metadata.Prefix) ? "" : $", object = {{ key = [{{ prefix = \"{metadata.Prefix}\" }}] }}";
        var resource = new StringBuilder();
        resource.AddResourceHeaderAndName("aws_cloudwatch_event_rule", Name + "-rule");
        // The rule is deployed enabled or disabled as IsEventBridgeEnabled says.
        resource.AddTerraformBooleanProperty(new("is_enabled", metadata.IsEventBridgeEnabled));
        // The pattern matches S3 "Object Created" events whose bucket name equals BucketName.
        // Values that are terraform expressions, such as jsonencode calls and resource references,
        // are passed with the extra true flag; plain names are not.
        resource.Append(' ').AddTerraformStringProperty(new("event_pattern",
            $"jsonencode({{ source = [\"aws.s3\"], detail-type = [\"Object Created\"], detail = {{ bucket = {{ name = [\"{metadata.BucketName}\"] }}{objectFilter} }} }})"), true);
        return resource.AppendLine("}").ToString();
    }

    private static string Role(ApiDestination destination)
    {
        var resource = new StringBuilder();
        // EventBridge assumes this role to call the destination, and Target passes its ARN.
        resource.AddResourceHeaderAndName("aws_iam_role", Name + "-role");
        // The trust policy lets only the events.amazonaws.com service assume the role.
        resource.AddTerraformStringProperty(new("assume_role_policy",
            "jsonencode({ Version = \"2012-10-17\", Statement = [{ Effect = \"Allow\", Action = \"sts:AssumeRole\", Principal = { Service = \"events.amazonaws.com\" } }] })"), true);
        resource.Append(' ').AppendLine("inline_policy {");
        resource.Append("  ").AddTerraformStringProperty(new("name", Name + "-invoke"));
        // The inline policy grants only events:InvokeApiDestination, and only on this destination.
        resource.Append("  ").AddTerraformStringProperty(new("policy",
            $"jsonencode({{ Version = \"2012-10-17\", Statement = [{{ Effect = \"Allow\", Action = \"events:InvokeApiDestination\", Resource = {destination.GetArnPlaceholder()} }}] }})"), true);
        resource.AppendLine(" }");
        return resource.AppendLine("}").ToString();
    }

    private static string Target(ApiDestination destination)
    {
        var resource = new StringBuilder();
        resource.AddResourceHeader("aws_cloudwatch_event_target", Name + "-target");
        // The rule and role references name the resources that Rule and Role create, so this
        // target links the rule, the destination and the role.
        resource.Append(' ').AddTerraformStringProperty(new("rule", $"aws_cloudwatch_event_rule.{Name}-rule.name"), true);
        resource.Append(' ').AddTerraformStringProperty(new("arn", destination.GetArnPlaceholder()), true);
        resource.Append(' ').AddTerraformStringProperty(new("role_arn", $"aws_iam_role.{Name}-role.arn"), true);
        return resource.AppendLine("}").ToString();
    }
}
