/*
 * Field sets compared to decide whether two core server entries match.
 */
namespace jalridex.mdcs.models;

public enum MetaDefenderEqualityStrategy
{
    ByAllFields,
    ById,
    ByIpAndWorkflowRuleAndCorePoolId,
    ByUrlAndCorePoolId,
}
