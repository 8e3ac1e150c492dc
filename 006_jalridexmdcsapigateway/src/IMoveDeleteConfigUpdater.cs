/*
 * Asynchronously returns an updated move/delete remediation config from the current config, the
 * DTO and a source storage id.
 */
using jalridex.mdcs.models;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface IMoveDeleteConfigUpdater
    {
        Task<MoveDeleteRemediationConfig> UpdateMoveDeleteRemediationConfig(MoveDeleteRemediationConfig moveDeleteRemediationConfig,
            MoveDeleteRemediationConfigDto moveDeleteRemediationConfigParams, string sourceStorageId);
    }
}
