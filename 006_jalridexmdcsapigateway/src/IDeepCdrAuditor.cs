/*
 * Logs deep CDR revert activity in two steps: the start of a revert for an encrypted file, and its
 * outcome. Each step uses its own DTO.
 */
using System.Threading.Tasks;
using System.Threading;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IDeepCdrAuditor
    {
        Task LogRevertEncryptedFile(RevertEncryptedFileDto revertEncryptedFileDto, CancellationToken cancellationToken = default);
        Task LogStartRevertForEncryptedFile(RevertEncryptedFileStartDto revertEncryptedFileStartDto, CancellationToken cancellationToken = default);
    }
}
