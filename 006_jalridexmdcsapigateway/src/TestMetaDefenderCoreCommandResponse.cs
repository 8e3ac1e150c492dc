namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Response model
/// </summary>
public sealed class TestMetaDefenderCoreCommandResponse : RestResponse
{
    /// <summary>
    /// Response Result enum
    /// <para>success/failedRuleNotFound/failedSettingsInvalid</para>
    /// </summary>
    /// <example>success</example>
    internal ResultType Result { get; init; }
    /// <summary>
    /// Every value needs a matching case in the update pipeline, which throws on anything else.
    /// </summary>
    public enum ResultType
    {
        Success,
        FailedRuleNotFound,
        FailedSettingsInvalid,
    }
}
