/*
 * Data contracts for license status and activation. They hold per-storage user counts against
 * licensed limits, an overall validation outcome with one optional entry per storage kind, and the
 * two activation inputs: license content or a key. The types only carry values, and none of them
 * works out validity.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class StorageLicenseDto
    {
        [DataMember]
        public long StorageUsersCount { get; set; }
        [DataMember]
        public long LicensedUsersCount { get; set; }
        [DataMember]
        public bool IsValid { get; set; }
    }

    [DataContract]
    public sealed class LicenseValidationDto : RestResponse
    {
        [DataMember]
        public ValidationResultType ValidationResult { get; set; }
        
        /// <summary>
        /// Each per-storage entry is nullable, so a response may carry results for some storage
        /// kinds and leave the rest null.
        /// </summary>
        [DataMember]
        public StorageLicenseValidationDto? AmazonS3License { get; set; }
        [DataMember]
        public StorageLicenseValidationDto? OneDriveLicense { get; set; }
        [DataMember]
        public StorageLicenseValidationDto? BoxLicense { get; set; }
        [DataMember]
        public StorageLicenseValidationDto? SmbLicense { get; set; }
        [DataMember]
        public StorageLicenseValidationDto? AzureBlobLicense { get; set; }
        [DataMember]
        public StorageLicenseValidationDto? AlibabaCloudLicense { get; set; }
        [DataMember]
        public StorageLicenseValidationDto? GoogleCloudLicense { get; set; }
        
        /// <summary>
        /// Values 0 to 3 describe the license state, and 100 and 101 are numbered apart from them
        /// for errors raised while checking.
        /// </summary>
        public enum ValidationResultType
        {
            Valid = 0,
            Expired = 1,
            NotFound = 2,
            UserLimitExceeded = 3,
            CommunicationError = 100,
            ErrorWhileFetchingUsersCount = 101
        }
    }

    [DataContract]
    public sealed class StorageLicenseValidationDto
    {
        [DataMember]
        public long StorageUsersCount { get; set; }
        [DataMember]
        public long LicensedUsersCount { get; set; }
        [DataMember]
        public bool IsValid { get; set; }
    }

    [DataContract]
    public sealed class OfflineActivationParameters
    {
        [DataMember]
        public string LicenseContent { get; set; }
    }

    [DataContract]
    public sealed class OnlineActivationParameters
    {
        /// <summary>
        /// When model validation runs, Required rejects null and, by default, empty or
        /// whitespace-only strings, and reports the given message.
        /// </summary>
        [DataMember, Required(ErrorMessage = "Activation key cannot be null")]
        public string Key { get; set; }
    }
}
