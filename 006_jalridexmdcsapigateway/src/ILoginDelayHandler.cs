/*
 * Tracks login delay on a User. Increasing and resetting the delay are asynchronous and require a
 * cancellation token, while the disabled check and the wait-time lookup are synchronous. Wait time
 * is returned as a string-to-string dictionary.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface ILoginDelayHandler
    {
        Task IncreaseLoginDelayTime(User user, CancellationToken cancellationToken);
        Task ResetLoginDelayTime(User user, CancellationToken cancellationToken);
        bool IsAccountTemporarilyDisabled(User user);
        Dictionary<string, string> GetWaitTime(User user);
    }
}
