/*
 * Holds the connection settings for an S3-style object storage as a data contract, with
 * DataAnnotations attributes checked against the stored values. Every string property routes its
 * setter through StringNormalizedParameters.NormalizeParameterString. As a result, the getters and
 * the validators see the normalized text, not what the caller assigned. FolderLocation also passes
 * that result through NormalizeFolderLocation.
 */
using Microsoft.AspNetCore.Http;
using jalridex.mdcs.models;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AwsStorageParameters : StorageParametersBase
    {
        private string _normalizedServiceUrl;
        private string _normalizedAccessKeyId;
        private string _normalizedSecretAccessKey;
        private string _normalizedFolderLocation;
        private string _normalizedRegionEndpoint;
        private string _normalizedBucketName;
        private string _normalizedAssumeRoleArn;

        [DataMember]
        public string ServiceUrl
        {
            get => _normalizedServiceUrl;
            set => _normalizedServiceUrl = StringNormalizedParameters.NormalizeParameterString(value);
        }

        [DataMember]
        public string AccessKeyId
        {
            get => _normalizedAccessKeyId;
            set => _normalizedAccessKeyId = StringNormalizedParameters.NormalizeParameterString(value);
        }

        [DataMember]
        public string SecretAccessKey
        {
            get => _normalizedSecretAccessKey;
            set => _normalizedSecretAccessKey = StringNormalizedParameters.NormalizeParameterString(value);
        }

        [DataMember]
        public string RegionEndpoint
        {
            get => _normalizedRegionEndpoint;
            set => _normalizedRegionEndpoint = StringNormalizedParameters.NormalizeParameterString(value);
        }

        /// <summary>
        /// BucketName is the only string property marked Required, and the check runs on the
        /// normalized value rather than the raw input.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "Bucket Name can not be null")]
        public string BucketName
        {
            get => _normalizedBucketName;
            set => _normalizedBucketName = StringNormalizedParameters.NormalizeParameterString(value);
        }

        [DataMember]
        public string FolderLocation
        {
            get => _normalizedFolderLocation;
            // Order matters here: the general string normalization runs first, and its result is
            // handed to NormalizeFolderLocation.
            set => _normalizedFolderLocation = StringNormalizedParameters.NormalizeFolderLocation(StringNormalizedParameters.NormalizeParameterString(value));
        }

        [DataMember]
        public bool UseIamRole { get; set; }

        /// <summary>
        /// For example, arn:aws:iam::123456789012:role/Reader matches, while a role name containing
        /// a slash or a space does not. A null or empty value passes, since
        /// RegularExpressionAttribute only checks non-empty strings.
        /// </summary>
        [DataMember]
        [RegularExpression(@"^arn:aws:iam::\d+:role/[a-zA-Z0-9_+=,.@-]+$", ErrorMessage = "Please enter a valid assume role ARN")]
        public string AssumeRoleArn
        {
            get => _normalizedAssumeRoleArn;
            set => _normalizedAssumeRoleArn = StringNormalizedParameters.NormalizeParameterString(value);
        }

        [DataMember]
        [Required]
        public StorageVendorType StorageVendorType { get; set; }
    }
}
