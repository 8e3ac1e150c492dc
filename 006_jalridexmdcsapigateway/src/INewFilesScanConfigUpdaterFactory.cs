/*
 * Creates a new-files scan config updater for a storage id and its initial config.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal interface INewFilesScanConfigUpdaterFactory
    {
        INewFilesScanConfigUpdater CreateNewFilesScanConfigUpdater(
            string storageId, NewFilesScanConfig initialNewFilesScanConfig);
    }
}
