namespace jalridex.mdcs.terraform;

/// <summary>
/// The numbers travel on the bus (RunEventBridgeTerraformScriptEvent.TerraformCommand) from the API
/// gateway's enum of the same name, so they must stay equal to its values.
/// </summary>
public enum TerraformCommandEnum
{
    Apply = 0,
    Destroy = 1,
    Plan = 2,
    Init = 100,
    Validate = 101,
}
