/*
 * Parses a bucket policy from its JSON text and judges whether its statements are compliant. A
 * policy is non-compliant when any statement with an Allow effect has a wildcard in its Action or
 * Principal.
 */
using Amazon.S3.Model;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class BucketPolicyExtensions
    {
        private const string AmazonS3PolicyWildcard = "*";
        private const string EffectAllow = "Allow";

        public static BucketPolicy GetBucketPolicy(this GetBucketPolicyResponse getBucketPolicyResponse, string bucketName)
        {
            try
            {
                return JsonConvert.DeserializeObject<BucketPolicy>(getBucketPolicyResponse.Policy);
            }
            catch (JsonException jsonException)
            {
                // JSON failures are rewrapped with the bucket name so that callers can tell which
                // bucket's policy failed to parse.
                throw new AmazonS3BucketPolicyDeserializationException($"GetBucketPolicyResponseExtensions: Failed to deserialize bucket ({bucketName}) policy", jsonException);
            }
        }

        public static bool HasCompliantStatements(this BucketPolicy bucketPolicy)
        {
            // The wildcard match is a substring test, so "s3:Get*" counts as well as "*"; Allow is
            // matched case-insensitively, so Deny statements with wildcards do not fail the check.
            return !bucketPolicy.Statements.Any(s => HasAllowEffect(s.Effect) && (ContainsWildcard(s.Action) || ContainsWildcard(s.Principal)));
        }

        private static bool HasAllowEffect(string effect)
        {
            return string.Equals(effect, EffectAllow, StringComparison.OrdinalIgnoreCase);
        }

        private static bool ContainsWildcard(string policyField)
        {
            return policyField.Contains(AmazonS3PolicyWildcard);
        }
    }
}
