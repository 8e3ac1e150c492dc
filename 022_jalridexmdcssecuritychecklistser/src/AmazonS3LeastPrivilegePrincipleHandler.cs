/*
 * Applies a least-privilege test to an S3 bucket by fetching both its bucket policy and an access
 * control list through the shared checklist service, then judging the policy first and the ACL
 * second. A policy with non-compliant statements, or an ACL granting anything to the all-users or
 * authenticated-users groups, returns NotConfigured with an information log. Otherwise the result
 * is Enabled. S3 service and HTTP failures from either fetch are logged and rethrown wrapped with
 * the least-privilege title.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdcs.security.checklist.service;

internal sealed class AmazonS3LeastPrivilegePrincipleHandler : IAmazonS3SecurityChecklistItemHandler
{
    private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;
    /// <summary>
    /// Grantee URIs of the two predefined S3 groups that the ACL check looks for; the comparison
    /// ignores case.
    /// </summary>
    private const string AllUsersGroupUri = "http://acs.amazonaws.com/groups/global/AllUsers";
    private const string AuthenticatedUsersGroupUri = "http://acs.amazonaws.com/groups/global/AuthenticatedUsers";

    public AmazonS3LeastPrivilegePrincipleHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
    {
        _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService;
    }

    public async Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var storageLogInfo = storage.GetLogInfo();
        var storageSourceLogInfo = storage.Source.GetLogInfo();
        try
        {
            var bucketPolicyResponse = await _amazonS3SecurityChecklistItemHandlerService.GetBucketPolicy(storage, cancellationToken).ConfigureAwait(false);
            // Both fetches finish before either check runs, so a failure in the ACL fetch aborts
            // the test even when the policy alone would already fail it.
            var bucketAclResponse = await _amazonS3SecurityChecklistItemHandlerService.GetS3ObjectAccessControlList(storage, cancellationToken).ConfigureAwait(false);
            // The policy is judged first, so when both are at fault only the policy message is
            // logged.
            if (!IsBucketPolicyConfiguredCorrectly(bucketPolicyResponse, storage.Source.BucketName))
            {
                Log.Information($"{nameof(AmazonS3LeastPrivilegePrincipleHandler)}: Check Failed! Bucket from storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})" +
                                $" policy contains statement that " +
                                $"allows action wildcard or identity (Principal) wildcard ",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
                return SecurityChecklistItemStatus.NotConfigured;
            }
            if (!IsBucketAccessControlListConfiguredCorrectly(bucketAclResponse))
            {
                Log.Information($"{nameof(AmazonS3LeastPrivilegePrincipleHandler)}: Check Failed! S3 object access control lists (ACLs) from storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})" +
                                $" provides read, write or full-access to All Users or Any authenticated AWS user.",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
                return SecurityChecklistItemStatus.NotConfigured;
            }
        }
        catch (Exception ex) when(ex is Amazon.Runtime.AmazonServiceException or HttpRequestException)
        {
            var message =
                $"{nameof(AmazonS3LeastPrivilegePrincipleHandler)}: Failed to get least privilege settings for storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because {ex.Message}";
            Log.Error(ex, $"{nameof(AmazonS3LeastPrivilegePrincipleHandler)}: Failed to get least privilege settings for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            throw new SecurityChecklistItemException(SecurityChecklistItemTitle.PrincipleOfLeastPrivilege, message, ex);
        }
        return SecurityChecklistItemStatus.Enabled;
    }

    /// <summary>
    /// Returns true when no grant names either group; a grant to either fails the check whatever
    /// permission it carries. A null response passes. So does a null list, which makes Any yield
    /// null.
    /// </summary>
    private static bool IsBucketAccessControlListConfiguredCorrectly([AllowNull] GetACLResponse bucketAclResponse)
    {
        if (bucketAclResponse == null)
        {
            return true;
        }
        var accessControlList = bucketAclResponse.AccessControlList;
        // A grant without a grantee gives a null URI, which matches neither group.
        var accessControlListHasGrantee = accessControlList?.Grants.Any(g =>
            string.Equals(g.Grantee?.URI, AllUsersGroupUri, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(g.Grantee?.URI, AuthenticatedUsersGroupUri, StringComparison.OrdinalIgnoreCase));
        return accessControlListHasGrantee != true;
    }

    /// <summary>
    /// Treats a missing, empty or whitespace-only policy as compliant. Otherwise the policy is
    /// parsed against the bucket name and its statements decide the result.
    /// </summary>
    private static bool IsBucketPolicyConfiguredCorrectly([AllowNull] GetBucketPolicyResponse bucketPolicyResponse, string bucketName)
    {
        if (string.IsNullOrWhiteSpace(bucketPolicyResponse?.Policy))
        {
            return true;
        }
        try
        {
            var bucketPolicy = bucketPolicyResponse.GetBucketPolicy(bucketName);
            return bucketPolicy.HasCompliantStatements();
        }
        catch (AmazonS3BucketPolicyDeserializationException ex)
        {
            // A policy that cannot be parsed is logged with the bucket name and rethrown as a
            // SecurityChecklistItemException keeping the parse error's message.
            Log.Error(ex, "An error has occurred when checking bucket ({bucket}) policy configuration", bucketName);
            throw new SecurityChecklistItemException(SecurityChecklistItemTitle.PrincipleOfLeastPrivilege, ex.Message, ex);
        }
    }
}
