namespace jalridex.mdcs.terraform;

public sealed record TerraformProcessOptions
{
    internal TerraformProcessType TerraformProcessType { get; init; }
    internal TerraformCommandEnum TerraformCommandEnum { get; init; }
    internal string WorkingDirectory { get; init; }
    internal ProcessMetadata ProcessMetadata { get; init; }

    internal EventBridgeTerraformProcessMetadata GetProcessMetadata()
    {
        // Only EventBridge runs are handled (the service stores its EventBridge scripts as
        // DeployingTerraform); other kinds throw, and metadata of another type fails the cast.
        return TerraformProcessType switch
        {
            TerraformProcessType.EventBridge or TerraformProcessType.DeployingTerraform
                => (EventBridgeTerraformProcessMetadata)ProcessMetadata,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
