/*
 * Carries license details as a REST response: product, expiration, deployment and activation data,
 * raw license content, and one StorageLicenseDto per storage kind, each a DataMember.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class LicenseDto : RestResponse
    {
        /// <summary>
        /// Hides the base ResultType with license outcomes; being internal, it and Result carry no
        /// DataMember.
        /// </summary>
        internal new enum ResultType
        {
            Success,
            NotFound,
            UnableToRetrieve
        }

        internal new ResultType Result { get; init; }

        [DataMember] public string ProductId { get; set; }
        [DataMember] public string ProductName { get; set; }
        [DataMember] public long Expiration { get; set; }
        [DataMember] public string DeploymentId { get; set; }
        [DataMember] public string ActivationKey { get; set; }
        [DataMember] public string LicenseContent { get; set; }
        [DataMember] public StorageLicenseDto AmazonLicense { get; set; }
        [DataMember] public StorageLicenseDto OneDriveLicense { get; set; }
        [DataMember] public StorageLicenseDto BoxLicense { get; set; }
        [DataMember] public StorageLicenseDto SmbLicense { get; set; }
        [DataMember] public StorageLicenseDto AzureBlobLicense { get; set; }
    }
}
