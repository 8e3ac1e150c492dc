using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal interface IScanConfigUpdaterFactory : INewFilesScanConfigUpdaterFactory, IPostActionsUpdatersFactory
    {
    }
}
