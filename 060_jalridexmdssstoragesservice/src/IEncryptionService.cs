using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Runs at startup and replaces stored secrets with their encrypted form.
/// </summary>
internal interface IEncryptionService
{
    /// <summary>
    /// Encrypt overwrite the current state of the secret in the database with the ecrypted one.
    /// </summary>
    Task OnStarted(CancellationToken cancellationToken = default);
}
