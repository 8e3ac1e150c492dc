/*
 * Builds a resource's ARN reference expression; tag aws_x and name y give aws_x.y.arn.
 */
namespace jalridex.mdcs.terraform;

internal static class TerraformResourceExtensions
{
    public static string GetResourceArn(this ITerraformResource resource,
                                        string resourceTag)
        => resourceTag + "." + resource.Name + ".arn";
}
