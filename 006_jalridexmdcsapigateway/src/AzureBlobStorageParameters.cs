/*
 * Carries Azure Blob connection settings as a data contract. Each string setter stores the result
 * of StringNormalizedParameters.NormalizeParameterString, and the StringLength attributes are
 * evaluated on that stored value.
 */
using jalridex.mdcs.models;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AzureBlobStorageParameters : StorageParametersBase
    {
        private string _normalizedTenantId;
        private string _normalizedStorageAccount;
        private string _normalizedClientId;
        private string _normalizedClientSecret;
        private string _normalizedContainer;

        /// <summary>
        /// TenantId and ClientId must be exactly 36 characters after normalization, so a 35 or 37
        /// character value fails.
        /// </summary>
        [DataMember]
        [StringLength(36, MinimumLength = 36)]
        public string TenantId
        {
            get => _normalizedTenantId;
            set => _normalizedTenantId = StringNormalizedParameters.NormalizeParameterString(value);
        }

        /// <summary>
        /// StorageAccount accepts 3 to 24 characters: a 2 character name fails and a 24 character
        /// one passes.
        /// </summary>
        [DataMember]
        [StringLength(24, MinimumLength = 3)]
        public string StorageAccount
        {
            get => _normalizedStorageAccount;
            set => _normalizedStorageAccount = StringNormalizedParameters.NormalizeParameterString(value);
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
        /// Container has a 63 character maximum but no minimum, so an empty string passes this
        /// check.
        /// </summary>
        [DataMember]
        [StringLength(63)]
        public string Container
        {
            get => _normalizedContainer;
            set => _normalizedContainer = StringNormalizedParameters.NormalizeParameterString(value);
        }
    }
}
