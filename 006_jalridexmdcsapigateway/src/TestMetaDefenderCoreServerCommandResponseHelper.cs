/*
 * Maps a test-core outcome to a response holding only a result code, a localisation key and an
 * English message, with no core or pool attached. GetResult covers three outcomes and throws
 * ArgumentOutOfRangeException for any other value. The builders are static because there is no
 * instance state.
 */
namespace jalridex.mdcs.api.gateway;

internal sealed class TestMetaDefenderCoreServerCommandResponseHelper : IResultBuilder<TestMetaDefenderCoreCommandResponse, TestMetaDefenderCoreCommandResponse.ResultType>
{
    /// <summary>
    /// Each call builds a fresh object; a new ResultType member must be added to this switch, or it
    /// throws.
    /// </summary>
    public TestMetaDefenderCoreCommandResponse GetResult(TestMetaDefenderCoreCommandResponse.ResultType result)
    {
        return result switch
        {
            TestMetaDefenderCoreCommandResponse.ResultType.Success => GetSuccess(),
            TestMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid => GetFailedSettingsInvalid(),
            TestMetaDefenderCoreCommandResponse.ResultType.FailedRuleNotFound => GetFailedRuleNotFound(),
            _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
        };
    }

    private static TestMetaDefenderCoreCommandResponse GetSuccess()
    {
        return new TestMetaDefenderCoreCommandResponse
        {
            Result = TestMetaDefenderCoreCommandResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }

    /// <summary>
    /// Shares its key and message with the add-core rule-not-found response, so both resolve to the
    /// same localised text.
    /// </summary>
    private static TestMetaDefenderCoreCommandResponse GetFailedRuleNotFound()
    {
        return new TestMetaDefenderCoreCommandResponse
        {
            Result = TestMetaDefenderCoreCommandResponse.ResultType.FailedRuleNotFound,
            ResponseKey = "REST_API_MSG_ADD_METADEFENDER_CORE_SERVER_FAILED_CORE_RULE_NOT_FOUND",
            ResponseMessage = "Failed to add MetaDefender Core server. The MetaDefender Core rule does not exist."
        };
    }

    /// <summary>
    /// Likewise shares the invalid-settings key and message with the add-or-update base.
    /// </summary>
    private static TestMetaDefenderCoreCommandResponse GetFailedSettingsInvalid()
    {
        return new TestMetaDefenderCoreCommandResponse
        {
            Result = TestMetaDefenderCoreCommandResponse.ResultType.FailedSettingsInvalid,
            ResponseKey = "REST_API_MSG_METADEFENDER_CORE_SETTINGS_INVALID",
            ResponseMessage = "Failed to add MetaDefender Core server. MetaDefender Core settings are not valid"
        };
    }
}
