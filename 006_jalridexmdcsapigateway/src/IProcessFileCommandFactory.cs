/*
 * Builds a process-file command from base parameters and a storage protocol type.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IProcessFileCommandFactory
    {
        IProcessFileCommand ProcessFileCommand(ProcessFileParametersBase parameters,
            StorageProtocolType storageProtocolType);
    }
}
