/*
 * Predicates on a remediation config's blocking strategy; each compares against one enum value, so
 * any other strategy makes both return false.
 */
namespace jalridex.mdcs.models;

public static class MoveDeleteRemediationConfigExtensions
{
    public static bool IsStrictFileBlockingStrategyEnabled(this MoveDeleteRemediationConfig moveDeleteRemediationConfig)
        => moveDeleteRemediationConfig.BlockingStrategy == FileBlockingStrategy.Strict;

    public static bool IsConfigurableFileBlockingStrategyEnabled(this MoveDeleteRemediationConfig moveDeleteRemediationConfig)
        => moveDeleteRemediationConfig.BlockingStrategy == FileBlockingStrategy.Configurable;
}
