/*
 * Verifies the security checklist of one Amazon S3 storage. Each item is tested by a handler
 * chosen by the item's title. The result is written to the in-memory item and saved through the
 * checklist provider. Once every item task has finished, the checklist score and last update time
 * are stored. All dependencies are fixed at construction, so an instance serves exactly one
 * storage and one checklist. Items are checked concurrently, and each task changes only its own
 * item. The score is then read from the statuses those tasks left behind.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Serilog;
using static jalridex.mdcs.common.Extensions;

namespace jalridex.mdcs.security.checklist.service
{
    internal sealed class AmazonS3SecurityChecklistValidator : IStorageSecurityChecklistValidator
    {
        private readonly ISecurityChecklistProvider _securityChecklistProvider;
        private readonly IAmazonS3SecurityChecklistItemHandlerFactory _amazonS3SecurityChecklistItemHandlerFactory;
        private readonly AmazonS3Storage _storage;
        /// <summary>
        /// The same checklist object is mutated in place while items are checked, and its Id keys
        /// every provider write made by this class.
        /// </summary>
        private readonly SecurityChecklist _securityChecklist;
        private readonly ISecurityChecklistScoreCalculator _securityChecklistScoreCalculator;

        internal AmazonS3SecurityChecklistValidator(
            ISecurityChecklistProvider securityChecklistProvider,
            IAmazonS3SecurityChecklistItemHandlerFactory amazonS3SecurityChecklistItemHandlerFactory,
            ISecurityChecklistScoreCalculator securityChecklistScoreCalculator,
            AmazonS3Storage storage,
            SecurityChecklist securityChecklist
        )
        {
            // Every dependency is required; a null argument throws ArgumentNullException here
            // rather than failing partway through a verification.
            _securityChecklistProvider = securityChecklistProvider ?? throw new ArgumentNullException(nameof(securityChecklistProvider));
            _amazonS3SecurityChecklistItemHandlerFactory = amazonS3SecurityChecklistItemHandlerFactory ?? throw new ArgumentNullException(nameof(amazonS3SecurityChecklistItemHandlerFactory));
            _securityChecklistScoreCalculator = securityChecklistScoreCalculator ?? throw new ArgumentNullException(nameof(securityChecklistScoreCalculator));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _securityChecklist = securityChecklist ?? throw new ArgumentNullException(nameof(securityChecklist));
        }

        /// <summary>
        /// Only SecurityChecklistItemException is caught per item; any other exception from an
        /// item, including cancellation, is not handled in this method.
        /// </summary>
        public async Task VerifySecurityChecklist(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Wraps CheckItem so that a failing item is logged and recorded as Failed, while the
            // remaining items keep being checked.
            async Task Verify(SecurityChecklistItem item)
            {
                try
                {
                    await CheckItem(item, cancellationToken).ConfigureAwait(false);
                }
                catch (SecurityChecklistItemException ex)
                {
                    TemplateLog logInfo = _storage.GetLogInfo();
                    Log.Error(
                        exception: ex,
                        messageTemplate: $"VerifySecurityChecklist: Failed to verify security checklist item {ex.ItemTitle} for storage {logInfo.Template}",
                        propertyValues: logInfo.DataObjects
                    );
                    // The item is found again by the title carried in the exception, not by the
                    // item passed to Verify, and its failure reason becomes the exception message.
                    await SetFailureReason(ex.ItemTitle, ex, cancellationToken).ConfigureAwait(false);
                }
            }

            const int MaxDegreeOfParallelism = 10;
            // Every checklist item goes through Verify via WhenAllThrottled, with 10 passed as the
            // concurrency limit.
            await _securityChecklist.Items.WhenAllThrottled(Verify, MaxDegreeOfParallelism, cancellationToken).ConfigureAwait(false);
            // The score is calculated only after all items are checked, because the calculator
            // reads the statuses that the item tasks wrote onto the in-memory items.
            await UpdateScore(cancellationToken).ConfigureAwait(false);
            await SetLastUpdateTime(cancellationToken).ConfigureAwait(false);
        }

        private async Task UpdateScore(CancellationToken cancellationToken)
        {
            // The score is computed from the in-memory checklist, not reloaded from the provider,
            // so it reflects the statuses set during this run.
            var score = _securityChecklistScoreCalculator.GetScore(_securityChecklist);
            await _securityChecklistProvider.UpdateScore(_securityChecklist.Id, score, cancellationToken).ConfigureAwait(false);
        }

        private async Task SetFailureReason(SecurityChecklistItemTitle itemTitle, Exception ex, CancellationToken cancellationToken)
        {
            // Single throws if no item, or more than one item, carries this title.
            var item = _securityChecklist.Items.Single(o => o.Title == itemTitle);
            await SetSecurityChecklistItemStatusAndFailureReason(item, SecurityChecklistItemStatus.Failed, ex.Message, cancellationToken).ConfigureAwait(false);
        }

        private async Task CheckItem(SecurityChecklistItem item, CancellationToken cancellationToken)
        {
            // A disabled item that is already Untested needs no write, so it is skipped entirely.
            if (!item.IsEnabled && item.Status == SecurityChecklistItemStatus.Untested)
            {
                return;
            }

            if (!item.IsEnabled)
            {
                // A disabled item left in any other status is reset to Untested with an empty
                // failure reason, so stale results do not stay on it.
                await SetSecurityChecklistItemStatusAndFailureReason(item, SecurityChecklistItemStatus.Untested, "", cancellationToken).ConfigureAwait(false);
                return;
            }

            if (item.IsEnabled)
            {
                var itemOldStatus = item.Status;
                var itemNewStatus = await TestItem(item.Title, cancellationToken).ConfigureAwait(false);
                // The item is saved only when something changes. Example: an item was Failed with
                // the reason "timeout", and the test returns Failed again. The status is the same,
                // but the reason is non-empty, so the item is written with the reason cleared. An
                // item that was Passed with no reason and passes again is not written.
                if (itemNewStatus != itemOldStatus || (!string.IsNullOrWhiteSpace(item.FailureReason)))
                {
                    TemplateLog logInfo = _storage.GetLogInfo();
                    Log.Information(
                        messageTemplate: $"CheckItem: Security checklist item ({item.Title}) for storage {logInfo.Template} was checked successfully.",
                        propertyValues: logInfo.DataObjects
                    );
                    await SetSecurityChecklistItemStatusAndFailureReason(item, itemNewStatus, "", cancellationToken).ConfigureAwait(false);
                    return;
                }
            }
        }

        private async Task<SecurityChecklistItemStatus> TestItem(SecurityChecklistItemTitle itemTitle, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A new handler is obtained for every test, chosen by the item title; the title has to
            // be one the factory can map to a handler.
            IAmazonS3SecurityChecklistItemHandler amazonS3SecurityChecklistItemHandler = _amazonS3SecurityChecklistItemHandlerFactory.CreateAmazonS3SecurityChecklistItemHandler(itemTitle);
            var testedItemStatus = await amazonS3SecurityChecklistItemHandler.TestSecurityChecklistItem(_storage, cancellationToken).ConfigureAwait(false);
            return testedItemStatus;
        }

        private async Task SetSecurityChecklistItemStatusAndFailureReason(
            SecurityChecklistItem item,
            SecurityChecklistItemStatus itemNewStatus,
            string failureReason = "",
            CancellationToken cancellationToken = default
        )
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The in-memory item is changed before the provider call, so it keeps the new values
            // even if UpdateItem then throws.
            item.Status = itemNewStatus;
            item.FailureReason = failureReason;
            await _securityChecklistProvider.UpdateItem(_securityChecklist.Id, item, cancellationToken).ConfigureAwait(false);
        }

        private async Task SetLastUpdateTime(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The time is captured once, so the logged timestamp and the stored one are identical.
            var utcNow = DateTime.UtcNow;
            var logInfo = _storage.GetLogInfo();
            Log.Information(
                $"VerifySecurityChecklist: Security checklist for storage {logInfo.Template} was verified at {utcNow}",
                logInfo.DataObjects
            );
            await _securityChecklistProvider.UpdateLastUpdateTime(_securityChecklist.Id, utcNow, cancellationToken).ConfigureAwait(false);
        }
    }
}
