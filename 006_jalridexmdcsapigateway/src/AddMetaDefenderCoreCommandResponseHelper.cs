/*
 * Builds the add-core response by letting the shared base choose the outcome's key, message and
 * payload, then copying those fields into the add-specific response type.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class AddMetaDefenderCoreCommandResponseHelper : AddOrUpdateMetaDefenderCoreCommandResponseBase, IResultBuilder<AddMetaDefenderCoreCommandResponse,  AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
{
    public AddMetaDefenderCoreCommandResponseHelper(CorePool corePool, MetaDefenderCore metaDefenderCore) : base(corePool, metaDefenderCore)
    {
    }


    /// <summary>
    /// Hides the base method instead of overriding it, so this copy runs only when called through
    /// this class or its add-specific builder interface. ResponseMessageParams is copied even
    /// though the base never sets it.
    /// </summary>
    public new AddMetaDefenderCoreCommandResponse GetResult(AddOrUpdateMetaDefenderCoreCommandResponse.ResultType result)
    {
        var response = base.GetResult(result);

        return new AddMetaDefenderCoreCommandResponse()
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
