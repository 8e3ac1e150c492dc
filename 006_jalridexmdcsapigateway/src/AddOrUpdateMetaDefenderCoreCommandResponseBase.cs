/*
 * Maps an add-or-update outcome to a response that carries a localisation key, an English message
 * and the core and pool given at construction. The constructor stores both objects once. GetResult
 * then switches on the outcome and calls one private builder per case, and each builder returns a
 * new object. The four derived helpers call GetResult and copy its fields into their own response
 * types, so a change to a key or message here shows up in all of them.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// The class is not abstract, but its constructor is protected, so instances come only through the
/// derived helpers.
/// </summary>
internal class AddOrUpdateMetaDefenderCoreCommandResponseBase : IResultBuilder<AddOrUpdateMetaDefenderCoreCommandResponse, AddOrUpdateMetaDefenderCoreCommandResponse.ResultType>
{
    /// <summary>
    /// Placed unchanged into every response this instance builds; null is accepted here and passed
    /// through.
    /// </summary>
    private readonly MetaDefenderCore _metaDefenderCore;
    private readonly CorePool _corePool;

    protected AddOrUpdateMetaDefenderCoreCommandResponseBase(CorePool corePool, MetaDefenderCore metaDefenderCore)
    {
        _corePool = corePool;
        _metaDefenderCore = metaDefenderCore;
    }

    /// <summary>
    /// Each defined outcome has its own case. Any other value, such as an undefined number cast to
    /// the enum, throws ArgumentOutOfRangeException with that value attached. A new ResultType
    /// member needs a case and a builder here, or it falls into that throw.
    /// </summary>
    public AddOrUpdateMetaDefenderCoreCommandResponse GetResult(AddOrUpdateMetaDefenderCoreCommandResponse.ResultType result)
    {
        return result switch
        {
            AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Success => GetSuccess(),
            AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Unchanged => GetUnchanged(),
            AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedDuplicateCore => GetFailedDuplicateCore(),
            AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid => GetFailedSettingsInvalid(),
            AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderRuleNotFound => GetFailedMetaDefenderRuleNotFound(),
            AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderCoreError => GetFailedMetaDefenderCoreError(),
            _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
        };
    }

    /// <summary>
    /// The key and message are the same whether the caller added or updated a core, because the
    /// derived helpers copy them as they are.
    /// </summary>
    private AddOrUpdateMetaDefenderCoreCommandResponse GetSuccess()
    {
        return new AddOrUpdateMetaDefenderCoreCommandResponse
        {
            Result = AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_ADD_METADEFENDER_CORE_SERVER_SUCCESS",
            ResponseMessage = "MetaDefender Core successfully updated",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }

    private AddOrUpdateMetaDefenderCoreCommandResponse GetUnchanged()
    {
        return new AddOrUpdateMetaDefenderCoreCommandResponse
        {
            Result = AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.Unchanged,
            ResponseKey = "REST_API_MSG_UPDATE_METADEFENDER_CORE_SERVER_UNCHANGED",
            ResponseMessage = "MetaDefender Core current configuration is identical with the one saved in the database.",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }

    /// <summary>
    /// The builders differ only in Result, ResponseKey and ResponseMessage. All six attach both the
    /// core and the pool, and none of them sets ResponseMessageParams.
    /// </summary>
    private AddOrUpdateMetaDefenderCoreCommandResponse GetFailedDuplicateCore()
    {
        return new AddOrUpdateMetaDefenderCoreCommandResponse
        {
            Result = AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedDuplicateCore,
            ResponseKey = "REST_API_MSG_ADD_METADEFENDER_CORE_SERVER_FAILED_DUPLICATE_CORE",
            ResponseMessage = "Failed to add MetaDefender Core server. An instance with the same address already exists",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }

    private AddOrUpdateMetaDefenderCoreCommandResponse GetFailedSettingsInvalid()
    {
        return new AddOrUpdateMetaDefenderCoreCommandResponse
        {
            Result = AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid,
            ResponseKey = "REST_API_MSG_METADEFENDER_CORE_SETTINGS_INVALID",
            ResponseMessage = "Failed to add MetaDefender Core server. MetaDefender Core settings are not valid",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }

    private AddOrUpdateMetaDefenderCoreCommandResponse GetFailedMetaDefenderRuleNotFound()
    {
        return new AddOrUpdateMetaDefenderCoreCommandResponse
        {
            Result = AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderRuleNotFound,
            ResponseKey = "REST_API_MSG_ADD_METADEFENDER_CORE_SERVER_FAILED_CORE_RULE_NOT_FOUND",
            ResponseMessage = "Failed to add MetaDefender Core server. The MetaDefender Core rule does not exist.",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }

    /// <summary>
    /// Maps a core error to a generic key and message, so no detail about the error reaches the
    /// response.
    /// </summary>
    private AddOrUpdateMetaDefenderCoreCommandResponse GetFailedMetaDefenderCoreError()
    {
        return new AddOrUpdateMetaDefenderCoreCommandResponse
        {
            Result = AddOrUpdateMetaDefenderCoreCommandResponse.ResultType.FailedMetaDefenderCoreError,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred",
            MetaDefenderCore = _metaDefenderCore,
            CorePool = _corePool
        };
    }
}
