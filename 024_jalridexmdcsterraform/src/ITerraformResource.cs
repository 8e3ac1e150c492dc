namespace jalridex.mdcs.terraform;

/// <summary>
/// A resource block of a generated script; its text is its ToString().
/// </summary>
internal interface ITerraformResource
{
    string Name { get; }

    /// <summary>
    /// The reference expression other blocks use for this resource's ARN.
    /// </summary>
    string GetArnPlaceholder();
}

internal interface IApiDestinationTerraformResource : ITerraformResource
{
}

internal interface IApiDestinationConnectionTerraformResource : ITerraformResource
{
}

/// <summary>
/// The provider block of a generated script; its text is its ToString().
/// </summary>
internal interface ITerraformProvider
{
}

/// <summary>
/// The terraform block pinning the provider plugin; its text is its ToString().
/// </summary>
internal interface ITerraformProviderPackage
{
}
