/*
 * Maps a delete-core outcome to a DeletePersistMetaDefenderCoreCommandResponse, attaching the core
 * and pool passed at construction where the case includes them. Both constructor arguments default
 * to null, so a caller that has no core or pool can still build a response. GetResult switches on
 * the outcome, and each private builder returns a new object.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class DeleteMetaDefenderCoreServerCommandResponseHelper : IResultBuilder<DeletePersistMetaDefenderCoreCommandResponse, DeleteMetaDefenderCoreCommandResponse.ResultType>
{
    private readonly MetaDefenderCore _metaDefenderCore;
    private readonly CorePool _corePool;

    /// <summary>
    /// Takes the core first, then the pool: the reverse of the add-or-update helpers.
    /// </summary>
    public DeleteMetaDefenderCoreServerCommandResponseHelper(MetaDefenderCore metaDefenderCore = null, CorePool corePool = null)
    {
        _metaDefenderCore = metaDefenderCore;
        _corePool = corePool;
    }

    public DeletePersistMetaDefenderCoreCommandResponse GetResult(DeleteMetaDefenderCoreCommandResponse.ResultType result)
    {
        // Five outcomes are mapped; any other value throws ArgumentOutOfRangeException naming the
        // parameter and the value.
        return result switch
        {
            DeleteMetaDefenderCoreCommandResponse.ResultType.Success => GetSuccess(),
            DeleteMetaDefenderCoreCommandResponse.ResultType.FailedToDeleteMetaDefenderCoreServer => GetFailedToDeleteMetaDefenderCoreServer(),
            DeleteMetaDefenderCoreCommandResponse.ResultType.FailedMetadefenderCoreNotFound => GetFailedMetadefenderCoreNotFound(),
            DeleteMetaDefenderCoreCommandResponse.ResultType.FailedCorePoolNotFound => GetFailedCorePoolNotFound(),
            DeleteMetaDefenderCoreCommandResponse.ResultType.FailedLastMdCoreFromPool => GetFailedLastMdCoreFromPool(),
            _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
        };
    }

    /// <summary>
    /// Carries both objects along with a generic failure key and message.
    /// </summary>
    private DeletePersistMetaDefenderCoreCommandResponse GetFailedToDeleteMetaDefenderCoreServer()
    {
        return new DeletePersistMetaDefenderCoreCommandResponse
        {
            Result = DeleteMetaDefenderCoreCommandResponse.ResultType.FailedToDeleteMetaDefenderCoreServer,
            ResponseKey = "REST_API_MSG_DELETE_METADEFENDER_CORE_SERVER_FAILED",
            ResponseMessage = "Failed to delete MetaDefender Core server",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }

    /// <summary>
    /// Success sets no ResponseKey or ResponseMessage, only the result and both objects.
    /// </summary>
    private DeletePersistMetaDefenderCoreCommandResponse GetSuccess()
    {
        return new DeletePersistMetaDefenderCoreCommandResponse
        {
            Result = DeleteMetaDefenderCoreCommandResponse.ResultType.Success,
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }

    /// <summary>
    /// Static, so it cannot attach the stored core or pool; the response carries neither, even when
    /// they were given.
    /// </summary>
    private static DeletePersistMetaDefenderCoreCommandResponse GetFailedMetadefenderCoreNotFound()
    {
        return new DeletePersistMetaDefenderCoreCommandResponse
        {
            Result = DeleteMetaDefenderCoreCommandResponse.ResultType.FailedMetadefenderCoreNotFound,
            ResponseKey = "REST_API_MSG_DELETE_METADEFENDER_CORE_SERVER_FAILED_CORE_NOT_FOUND",
            ResponseMessage = "Failed to delete MetaDefender Core server. The MetaDefender Core does not exist."
        };
    }

    /// <summary>
    /// Attaches the core but leaves CorePool unset for this outcome.
    /// </summary>
    private DeletePersistMetaDefenderCoreCommandResponse GetFailedCorePoolNotFound()
    {
        return new DeletePersistMetaDefenderCoreCommandResponse
        {
            Result = DeleteMetaDefenderCoreCommandResponse.ResultType.FailedCorePoolNotFound,
            ResponseKey = "REST_API_MSG_DELETE_METADEFENDER_CORE_SERVER_FAILED_CORE_POOL_NOT_FOUND",
            ResponseMessage = "Failed to delete MetaDefender Core server. The associated core pool does not exist.",
            MetaDefenderCore = _metaDefenderCore
        };
    }

    /// <summary>
    /// Attaches both the core and its pool; the message states that the core is the last one in
    /// that pool.
    /// </summary>
    private DeletePersistMetaDefenderCoreCommandResponse GetFailedLastMdCoreFromPool()
    {
        return new DeletePersistMetaDefenderCoreCommandResponse
        {
            Result = DeleteMetaDefenderCoreCommandResponse.ResultType.FailedLastMdCoreFromPool,
            ResponseKey = "REST_API_MSG_DELETE_METADEFENDER_CORE_SERVER_FAILED_LAST_MD_CORE_FROM_POOL",
            ResponseMessage = "Failed to delete MetaDefender Core server. It is the last one from the associated core pool.",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool,
        };
    }
}
