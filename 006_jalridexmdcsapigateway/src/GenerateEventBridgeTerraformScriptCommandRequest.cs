/*
 * Request body for generating the Terraform script. Data annotations state which fields each
 * request must carry and in what form.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GenerateEventBridgeTerraformScriptCommandRequest : IRequest<GenerateEventBridgeTerraformScriptCommandResponse>
    {
        /// <summary>
        /// Required on a bool is met by false too, because a non-nullable bool always has a value.
        /// </summary>
        [DataMember]
        [Required]
        public bool IsEnabled { get; set; }

        [DataMember]
        [Required]
        public string StorageId { get; set; }

        /// <summary>
        /// Optional, but when given it must look like arn:aws:iam::123456789012:role/Name: only
        /// digits for the account, and only the listed characters in the role name.
        /// </summary>
        [DataMember]
        [RegularExpression("^arn:aws:iam::\\d+:role/[a-zA-Z0-9_+=,.@-]+$", ErrorMessage = "Please enter a valid assume role ARN")]
        public string AssumeRoleArn { get; set; }

        [DataMember]
        [Required]
        public string Region { get; set; }

        [DataMember]
        [Required]
        [RegularExpression("^https://.+/api/webhook/aws$", ErrorMessage = "The value has to start with https:// and end with /api/webhook/aws")]
        public string ApiEndpoint { get; set; }

        [DataMember]
        [Required]
        public string BucketName { get; set; }

        /// <summary>
        /// Exactly 36 characters, neither fewer nor more.
        /// </summary>
        [DataMember]
        [Required]
        [StringLength(36, MinimumLength = 36)]
        public string ApiValue { get; set; }

        /// <summary>
        /// Guarded by RequiredWhenUseIamRoleIsFalse rather than Required, like SecretKey below.
        /// </summary>
        [DataMember]
        [RequiredWhenUseIamRoleIsFalse]
        public string AccessKey { get; set; }

        [DataMember]
        [RequiredWhenUseIamRoleIsFalse]
        public string SecretKey { get; set; }

        [DataMember]
        [Required]
        public bool UseIamRole { get; set; }

        [DataMember]
        public string Prefix { get; set; }
    }
}
