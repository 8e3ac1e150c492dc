/*
 * Tracks a login delay for each user: two async calls raise or reset the delay, and two
 * synchronous reads report the lockout state and the wait time.
 */
using System.Threading;
using System.Threading.Tasks;

using System.Collections.Generic;

namespace jalridex.mdss.identity.service;

internal interface ILoginDelayHandler
{
    Task IncreaseLoginDelayTime(User user, CancellationToken cancellationToken);

    Task ResetLoginDelayTime(User user, CancellationToken cancellationToken);
    bool IsAccountTemporarilyDisabled(User user);
    Dictionary<string, string> GetWaitTime(User user);
}
