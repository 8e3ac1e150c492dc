/*
 * Creates the three post-action config updaters: deep CDR, file tagging and move/delete.
 */
namespace jalridex.mdcs.api.gateway
{
    internal interface IPostActionsUpdatersFactory
    {
        IDeepCdrConfigUpdater CreateDeepCdrConfigUpdater();
        IFileTaggingConfigUpdater CreateFileTaggingConfigUpdater();
        IMoveDeleteConfigUpdater CreateMoveDeleteConfigUpdater();
    }
}
