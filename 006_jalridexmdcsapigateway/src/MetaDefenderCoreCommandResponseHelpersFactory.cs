/*
 * Creates a new result builder for each add, update, persist-add, persist-update, delete or test
 * response, binding the given core and pool to it. The factory holds no state, so each call
 * returns an independent instance.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class MetaDefenderCoreCommandResponseHelpersFactory : IMetaDefenderCoreCommandResponseHelpersFactory
{
    public IResultBuilder<AddMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType> CreateAddMetaDefenderCoreCommandResponse(MetaDefenderCore metaDefenderCore, CorePool corePool)
    {
        // The factory takes the core and then the pool, but the add-or-update helpers take the
        // pool and then the core, so the arguments are passed in reverse order.
        return new AddMetaDefenderCoreCommandResponseHelper(corePool, metaDefenderCore);
    }

    public IResultBuilder<UpdateMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType> CreateUpdateMetaDefenderCoreCommandResponse(MetaDefenderCore metaDefenderCore, CorePool corePool)
    {
        return new UpdateMetaDefenderCoreCommandResponseHelper(corePool, metaDefenderCore);
    }

    public IResultBuilder<AddPersistMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType> CreateAddPersistMetaDefenderCoreCommandResponse(MetaDefenderCore metaDefenderCore, CorePool corePool)
    {
        return new AddPersistMetaDefenderCoreCommandResponseHelper(corePool, metaDefenderCore);
    }

    public IResultBuilder<UpdatePersistMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType> CreateUpdatePersistMetaDefenderCoreCommandResponse(MetaDefenderCore metaDefenderCore, CorePool corePool)
    {
        return new UpdatePersistMetaDefenderCoreCommandResponseHelper(corePool, metaDefenderCore);
    }

    /// <summary>
    /// Both arguments may be omitted; the delete helper takes them in the same core-then-pool
    /// order.
    /// </summary>
    public IResultBuilder<DeletePersistMetaDefenderCoreCommandResponse, DeleteMetaDefenderCoreCommandResponse.ResultType> CreateDeletePersistMetaDefenderCoreCommandResponse(MetaDefenderCore metaDefenderCore = null, CorePool corePool = null)
    {
        return new DeleteMetaDefenderCoreServerCommandResponseHelper(metaDefenderCore, corePool);
    }

    /// <summary>
    /// The test builder takes no core or pool; its responses carry only the result, key and
    /// message.
    /// </summary>
    public IResultBuilder<TestMetaDefenderCoreCommandResponse, TestMetaDefenderCoreCommandResponse.ResultType> CreateTestMetaDefenderCoreCommandResponse()
    {
        return new TestMetaDefenderCoreServerCommandResponseHelper();
    }
}
