/*
 * Supplies result builders for MetaDefender Core commands. Each builder maps a command result-type
 * value to a typed response and is built around the given MetaDefenderCore and CorePool. Add and
 * update builders, in both plain and persist variants, share
 * AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
public interface IMetaDefenderCoreCommandResponseHelpersFactory
{
    IResultBuilder<AddMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
        CreateAddMetaDefenderCoreCommandResponse(
            MetaDefenderCore metaDefenderCore, CorePool corePool);

    IResultBuilder<UpdateMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
        CreateUpdateMetaDefenderCoreCommandResponse(
            MetaDefenderCore metaDefenderCore, CorePool corePool);

    IResultBuilder<AddPersistMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
        CreateAddPersistMetaDefenderCoreCommandResponse(
            MetaDefenderCore metaDefenderCore, CorePool corePool);

    IResultBuilder<UpdatePersistMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
        CreateUpdatePersistMetaDefenderCoreCommandResponse(
            MetaDefenderCore metaDefenderCore, CorePool corePool);

    /// <summary>
    /// Both arguments default to null, so a delete-persist builder can be made without the core or
    /// its pool.
    /// </summary>
    IResultBuilder<DeletePersistMetaDefenderCoreCommandResponse, DeleteMetaDefenderCoreCommandResponse.ResultType>
        CreateDeletePersistMetaDefenderCoreCommandResponse(MetaDefenderCore metaDefenderCore = null, CorePool corePool = null);

    /// <summary>
    /// The test builder takes no arguments and maps its own ResultType.
    /// </summary>
    IResultBuilder<TestMetaDefenderCoreCommandResponse, TestMetaDefenderCoreCommandResponse.ResultType>
        CreateTestMetaDefenderCoreCommandResponse();
}
}
