/*
 * Shared outcome model for the add, update and persist commands: a RestResponse carrying a result
 * code plus the core and pool that the outcome concerns.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public class AddOrUpdateMetaDefenderCoreCommandResponse : RestResponse
{
    /// <summary>
    /// Response Result enum
    /// <para>success/unchanged/failedDuplicateCore/failedSettingsInvalid/failedMetaDefenderRuleNotFound/failedMetaDefenderCoreError</para>
    /// </summary>
    /// <example>success</example>
    internal ResultType Result { get; init; }

    internal MetaDefenderCore MetaDefenderCore { get; init; }
    internal CorePool CorePool { get; init; }
    public enum ResultType
    {
        Success,
        Unchanged,
        /// <summary>
        /// The update pipeline returns this when the duplicate check finds a matching core with a
        /// different Id.
        /// </summary>
        FailedDuplicateCore,
        FailedSettingsInvalid,
        FailedMetaDefenderRuleNotFound,
        FailedMetaDefenderCoreError
    }
}
