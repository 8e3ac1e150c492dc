/*
 * Renders the terraform settings block that declares the aws provider's source and pins it to a
 * fixed version, so init downloads the same provider each time. It keeps no state and returns the
 * same text on every call.
 */
using System.Text;

namespace jalridex.mdcs.terraform;

internal sealed class AwsProviderPackage : ITerraformProviderPackage
{
    public override string ToString()
    {
        var package = new StringBuilder();
        return package.AppendLine("terraform {")
                      .AppendLine(" required_providers {")
                      .AppendLine("  aws = {")
                      .AppendLine("   source = \"hashicorp/aws\"")
                      .AppendLine("   version = \"3.74.0\"")
                      .AppendLine("  }")
                      .AppendLine(" }")
                      .AppendLine("}")
                      .ToString();
    }
}
