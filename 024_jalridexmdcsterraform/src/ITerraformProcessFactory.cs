namespace jalridex.mdcs.terraform;

public interface ITerraformProcessFactory
{
    ITerraformProcess CreateProcessInfo(TerraformProcessOptions options);
}

/// <summary>
/// One terraform command, ready to run; Run reports whether the command exited with success.
/// </summary>
public interface ITerraformProcess
{
    Task<bool> Run(CancellationToken cancellationToken = default);
}
