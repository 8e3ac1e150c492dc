namespace jalridex.mdcs.terraform;

/// <summary>
/// The kind of script a process runs, which decides the metadata it carries.
/// </summary>
public enum TerraformProcessType
{
    EventBridge,
    DeployingTerraform
}
