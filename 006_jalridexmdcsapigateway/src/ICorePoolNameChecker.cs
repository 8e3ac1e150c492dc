/*
 * Asynchronously answers whether a core pool with the given name already exists.
 */
using jalridex.mdcs.common;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface ICorePoolNameChecker
    {
        Task<bool> DoesCorePoolWithSameNameExist(string name, CancellationToken cancellationToken = default);
    }
}
