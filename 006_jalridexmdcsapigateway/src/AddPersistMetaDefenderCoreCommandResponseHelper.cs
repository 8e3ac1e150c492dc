/*
 * Turns an add-or-update outcome into the persist-add response type by taking the base's key,
 * message and payload and copying them field by field.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class AddPersistMetaDefenderCoreCommandResponseHelper : AddOrUpdateMetaDefenderCoreCommandResponseBase, IResultBuilder<AddPersistMetaDefenderCoreCommandResponse,  AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
{
    public AddPersistMetaDefenderCoreCommandResponseHelper(CorePool corePool, MetaDefenderCore metaDefenderCore) : base(corePool, metaDefenderCore)
    {
    }


    /// <summary>
    /// Declared with new, so this copy runs only when called through this class or its persist-add
    /// builder interface. ResponseMessageParams is copied even though the base never sets it.
    /// </summary>
    public new AddPersistMetaDefenderCoreCommandResponse GetResult(AddOrUpdateMetaDefenderCoreCommandResponse.ResultType result)
    {
        var response = base.GetResult(result);

        return new AddPersistMetaDefenderCoreCommandResponse()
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
