/*
 * Turns an add-or-update outcome into the persist-update response type by taking the base's key,
 * message and payload and copying them field by field.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class UpdatePersistMetaDefenderCoreCommandResponseHelper : AddOrUpdateMetaDefenderCoreCommandResponseBase, IResultBuilder<UpdatePersistMetaDefenderCoreCommandResponse,  AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
{
    public UpdatePersistMetaDefenderCoreCommandResponseHelper(CorePool corePool, MetaDefenderCore metaDefenderCore) : base(corePool, metaDefenderCore)
    {
    }


    /// <summary>
    /// Declared with new, so this copy runs only when called through this class or its
    /// persist-update builder interface. ResponseMessageParams is copied even though the base never
    /// sets it.
    /// </summary>
    public new UpdatePersistMetaDefenderCoreCommandResponse GetResult(AddOrUpdateMetaDefenderCoreCommandResponse.ResultType result)
    {
        var response = base.GetResult(result);

        return new UpdatePersistMetaDefenderCoreCommandResponse()
        {
            CorePool = response.CorePool,
            MetaDefenderCore = response.MetaDefenderCore,
            Result = response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            ResponseMessageParams = response.ResponseMessageParams
        };
    }
}
