/*
 * Update result that keeps the initial and new retention configs internally. Only the inherited
 * data members are serialized.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateRetentionConfigDto : RestResponse
    {
        #region Properties
        internal RetentionConfig NewRetentionConfig { get; init; }

        internal RetentionConfig InitialRetentionConfig { get; init; }
        #endregion
    }
}
