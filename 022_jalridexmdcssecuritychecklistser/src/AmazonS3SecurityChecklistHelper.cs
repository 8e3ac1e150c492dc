/*
 * Builds the starting security checklist for an Amazon S3 storage. It holds eight check items,
 * each created with a fresh ObjectId, a priority and a guidance link. Nothing has been evaluated
 * yet, so the checklist and every item start disabled, with zero score, unknown status and no
 * failure reason. Later evaluation is expected to fill these in.
 */
using System.Collections.Generic;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MongoDB.Bson;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class AmazonS3SecurityChecklistHelper
    {
        /// <summary>
        /// Items are listed in priority order: two Critical, then four Major, then two Minor. Each
        /// property read below builds a new object, so two calls for the same storageId give lists
        /// whose items have different Ids. Keys derived from the id would therefore not carry over
        /// from an earlier default checklist.
        /// </summary>
        public static SecurityChecklist GetDefaultAmazonSecurityChecklist(string storageId)
        {
            var items = new List<SecurityChecklistItem> {Https, AuthenticatedAccess, LeastPrivilege, BucketVersion, ServerSideEncryption, BucketAccessLogging, DataReplication, ObjectLocking};

            // The checklist starts with Score 0, the minimum UTC timestamp and IsEnabled false.
            // That marks it as never scored and never switched on until something updates these
            // fields.
            return new SecurityChecklist
            {
                StorageId = storageId,
                Items = items,
                Score = 0,
                LastUpdateTime = DateTimeHelper.MinValueUtc,
                IsEnabled = false
            };
        }

        /// <summary>
        /// This is an expression-bodied property, not a cached field, so every access generates a
        /// new Id. Status Unknown and an empty FailureReason mean "not yet checked" rather than
        /// passed or failed.
        /// </summary>
        private static SecurityChecklistItem Https => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.Https,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Critical,
            HowToFixLink = "https://aws.amazon.com/premiumsupport/knowledge-center/s3-bucket-policy-for-config-rule/",
            FailureReason = string.Empty
        };

        private static SecurityChecklistItem AuthenticatedAccess => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.AuthenticatedAccess,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Critical,
            HowToFixLink = "https://docs.aws.amazon.com/AmazonS3/latest/userguide/access-control-block-public-access.html",
            FailureReason = string.Empty
        };

        /// <summary>
        /// The title constant is LeastPrivileges while the property is LeastPrivilege; the title
        /// value is what gets stored.
        /// </summary>
        private static SecurityChecklistItem LeastPrivilege => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.LeastPrivileges,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Major,
            HowToFixLink = "https://docs.aws.amazon.com/AmazonS3/latest/userguide/security-best-practices.html",
            FailureReason = string.Empty
        };

        private static SecurityChecklistItem BucketVersion => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.BucketVersion,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Major,
            HowToFixLink = "https://docs.aws.amazon.com/AmazonS3/latest/userguide/manage-versioning-examples.html",
            FailureReason = string.Empty
        };

        private static SecurityChecklistItem ServerSideEncryption => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.ServerSideEncryption,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Major,
            HowToFixLink = "https://docs.aws.amazon.com/AmazonS3/latest/userguide/serv-side-encryption.html",
            FailureReason = string.Empty
        };

        private static SecurityChecklistItem BucketAccessLogging => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.BucketAccessLogging,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Major,
            HowToFixLink = "https://docs.aws.amazon.com/AmazonS3/latest/userguide/enable-server-access-logging.html",
            FailureReason = string.Empty
        };

        /// <summary>
        /// Replication and object locking are the only Minor items, so they are the only ones the
        /// minor-priority filter in the checklist extensions returns for a default checklist.
        /// </summary>
        private static SecurityChecklistItem DataReplication => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.DataReplication,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Minor,
            HowToFixLink = "https://docs.aws.amazon.com/AmazonS3/latest/userguide/replication.html",
            FailureReason = string.Empty
        };

        private static SecurityChecklistItem ObjectLocking => new SecurityChecklistItem
        {
            Id = ObjectId.GenerateNewId().ToString(),
            Title = SecurityChecklistItemTitle.ObjectLocking,
            IsEnabled = false,
            Status = SecurityChecklistItemStatus.Unknown,
            Priority = SecurityChecklistPriority.Minor,
            HowToFixLink = "https://docs.aws.amazon.com/AmazonS3/latest/userguide/object-lock-overview.html",
            FailureReason = string.Empty
        };
    }
}
