/*
 * Reports whether any engine has a null EngineId; empty input gives false.
 */
namespace jalridex.mdss.core.infrastructure;

public static class CoreEngineRestHelper
{
    public static bool DoCoreEnginesHaveNullEngineId(IEnumerable<CoreEngine> coreEngines)
    {
        return coreEngines.Any(e => e.EngineId == null);
    }
}
