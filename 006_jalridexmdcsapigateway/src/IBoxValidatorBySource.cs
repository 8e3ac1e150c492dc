/*
 * Validates a Box storage as a whole and returns StorageValidationResult. It can also list Box
 * users through a caller-supplied admin client, asynchronously and cancellably.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdcs.api.gateway
{
    public interface IBoxValidatorBySource
    {
        Task<StorageValidationResult> ValidateBox(CancellationToken cancellationToken = default);
        Task<IEnumerable<BoxUser>> GetUsers(IBoxClient adminClient, CancellationToken cancellationToken = default);
    }
}
