/*
 * Compares MetaDefenderCore settings using one of four strategies fixed at construction: Id only,
 * URL plus core pool Id, IP plus workflow rule plus core pool Id, or every field. Every field is
 * also the fallback for undefined values. Equals and GetHashCode switch on the same field, and
 * GetHashCode feeds HashCode.Combine exactly the fields its strategy compares, so equal items get
 * equal hashes. Two null inputs are equal, and a single null input is unequal.
 */
namespace jalridex.mdcs.models;

public sealed class MetaDefenderEqualityComparer : IEqualityComparer<MetaDefenderCore>
{
    private readonly MetaDefenderEqualityStrategy _strategy;

    /// <summary>
    /// There is no default strategy, so the caller must pick one.
    /// </summary>
    public MetaDefenderEqualityComparer(MetaDefenderEqualityStrategy strategy)
    {
        _strategy = strategy;
    }

    public bool Equals(MetaDefenderCore? x, MetaDefenderCore? y)
    {
        // Edge cases
        if (x == null && y == null)
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }
        
        var areEquals = _strategy switch
        {
            MetaDefenderEqualityStrategy.ByAllFields => EqualsByAllFields(x, y),
            MetaDefenderEqualityStrategy.ById => EqualsById(x, y),
            MetaDefenderEqualityStrategy.ByIpAndWorkflowRuleAndCorePoolId => EqualsByIpAndWorkflowRuleAndCorePoolId(x, y),
            MetaDefenderEqualityStrategy.ByUrlAndCorePoolId => EqualsByUrlAndCorePoolId(x, y),
            _ => EqualsByAllFields(x, y)
        };
        return areEquals;
    }

    private static bool EqualsById(MetaDefenderCore x, MetaDefenderCore y)
    {
        return string.Equals(x.Id, y.Id, StringComparison.Ordinal);
    }

    private static bool EqualsByAllFields(MetaDefenderCore x, MetaDefenderCore y)
    {
        // The two calls without a StringComparison argument still compare ordinally, as the plain
        // string.Equals overload does, so every string field follows the same rule. The API key
        // and timeout also count, so two otherwise identical entries with different keys are
        // unequal.
        return string.Equals(x.Id, y.Id, StringComparison.Ordinal)
               && string.Equals(x.Url, y.Url, StringComparison.Ordinal)
               && string.Equals(x.Ip, y.Ip, StringComparison.Ordinal)
               && string.Equals(x.ApiKey, y.ApiKey, StringComparison.Ordinal)
               && x.Timeout.Equals(y.Timeout)
               && string.Equals(x.UserAgent, y.UserAgent, StringComparison.Ordinal)
               && string.Equals(x.WorkflowRule, y.WorkflowRule)
               && string.Equals(x.CorePoolId, y.CorePoolId);
    }

    private static bool EqualsByIpAndWorkflowRuleAndCorePoolId(MetaDefenderCore x, MetaDefenderCore y)
    {
        return string.Equals(x.Ip, y.Ip, StringComparison.Ordinal)
               && string.Equals(x.WorkflowRule, y.WorkflowRule, StringComparison.Ordinal)
               && string.Equals(x.CorePoolId, y.CorePoolId, StringComparison.Ordinal);
    }

    private static bool EqualsByUrlAndCorePoolId(MetaDefenderCore x, MetaDefenderCore y)
    {
        return string.Equals(x.Url, y.Url, StringComparison.Ordinal)
               && string.Equals(x.CorePoolId, y.CorePoolId, StringComparison.Ordinal);
    }

    public int GetHashCode(MetaDefenderCore obj)
    {
        return _strategy switch
        {
            MetaDefenderEqualityStrategy.ById => HashCode.Combine(obj.Id),
            MetaDefenderEqualityStrategy.ByIpAndWorkflowRuleAndCorePoolId => HashCode.Combine(obj.Ip, obj.WorkflowRule, obj.CorePoolId),
            MetaDefenderEqualityStrategy.ByUrlAndCorePoolId => HashCode.Combine(obj.Url, obj.CorePoolId),
            _ => HashCode.Combine(obj.Id, obj.Url, obj.Ip, obj.ApiKey, obj.Timeout, obj.UserAgent, obj.WorkflowRule, obj.CorePoolId)
        };
    }
}
