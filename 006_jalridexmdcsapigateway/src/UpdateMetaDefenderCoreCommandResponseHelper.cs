/*
 * Builds the update-core response by letting the shared base choose the outcome's key, message and
 * payload, then copying those fields into the update-specific response type.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class UpdateMetaDefenderCoreCommandResponseHelper : AddOrUpdateMetaDefenderCoreCommandResponseBase, IResultBuilder<UpdateMetaDefenderCoreCommandResponse,  AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
{
    public UpdateMetaDefenderCoreCommandResponseHelper(CorePool corePool, MetaDefenderCore metaDefenderCore) : base(corePool, metaDefenderCore)
    {
    }


    /// <summary>
    /// Hides the base method instead of overriding it, so this copy runs only when called through
    /// this class or its update-specific builder interface. ResponseMessageParams is copied even
    /// though the base never sets it.
    /// </summary>
    public new UpdateMetaDefenderCoreCommandResponse GetResult(AddOrUpdateMetaDefenderCoreCommandResponse.ResultType result)
    {
        var response = base.GetResult(result);

        return new UpdateMetaDefenderCoreCommandResponse()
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
