/*
 * Sends a file-decryption status event, built as a FileDecryptionSignalREvent, asynchronously and
 * with an optional cancellation token.
 */
using System.Security;

using jalridex.mdcs.models;
using jalridex.mdcs.api.gateway;

using jalridex.mdcs.api.gateway;
using System.Threading;
using jalridex.mdcs.common;
using System.Threading.Tasks;


namespace jalridex.mdcs.api.gateway
{
    internal interface ICdrRevertBroadcaster
    {
        Task SendDecryptStatus(FileDecryptionSignalREvent fileDecryptionSignalREvent, CancellationToken cancellationToken = default);
    }
}
