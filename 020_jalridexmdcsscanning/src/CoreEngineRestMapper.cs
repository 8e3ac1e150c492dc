/*
 * Flattens a dictionary of engine lists into one sequence of CoreEngine objects, copying each
 * engine's id, database version, engine version, name and definition time.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning;

public static class CoreEngineRestMapper
{
    public static IEnumerable<CoreEngine> MapToCoreEngines(Dictionary<string, IEnumerable<CoreEnginesRest>> coreEnginesRest)
    {
        // Dictionary keys are dropped, and the mapping runs lazily on enumeration.
        return coreEnginesRest.SelectMany(engineTypePair => engineTypePair.Value, (engineTypePair, engine) =>
        {
            return new CoreEngine
            {
                EngineId = engine.EngId,
                DbVersion = engine.DbVer,
                EngineVersion = engine.EngineVersion,
                EngineName = engine.EngName,
                DefinitionTime = engine.DefTime
            };
        });
    }
}
