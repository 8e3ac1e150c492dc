/*
 * Data contract for OneDrive settings. Every string setter stores the output of
 * StringNormalizedParameters.NormalizeParameterString, so the length attributes and the getters
 * see the normalized text.
 */
using jalridex.mdcs.models;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class OneDriveStorageParameters : StorageParametersBase
    {
        private string _normalizedTenantId;
        private string _normalizedClientId;
        private string _normalizedClientSecret;
        private string _normalizedGroup;

        /// <summary>
        /// TenantId and ClientId must be exactly 36 characters after normalization.
        /// </summary>
        [DataMember]
        [StringLength(36, MinimumLength = 36)]
        public string TenantId
        {
            get => _normalizedTenantId;
            set => _normalizedTenantId = StringNormalizedParameters.NormalizeParameterString(value);
        }

        [DataMember]
        [StringLength(36, MinimumLength = 36)]
        public string ClientId
        {
            get => _normalizedClientId;
            set => _normalizedClientId = StringNormalizedParameters.NormalizeParameterString(value);
        }

        /// <summary>
        /// ClientSecret accepts 1 to 50 characters, so an empty secret fails. A null one passes,
        /// because StringLength skips null.
        /// </summary>
        [DataMember]
        [StringLength(50, MinimumLength = 1)]
        public string ClientSecret
        {
            get => _normalizedClientSecret;
            set => _normalizedClientSecret = StringNormalizedParameters.NormalizeParameterString(value);
        }

        /// <summary>
        /// Group has no length or required check.
        /// </summary>
        [DataMember]
        public string Group
        {
            get => _normalizedGroup;
            set => _normalizedGroup = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }
}
