/*
 * Commands that save three kinds of settings: e-mail notifications, retention and a single
 * security checklist item. Each command gets its parameters through the constructor, reads the
 * current state, writes the change through its provider and returns a DTO. The two configuration
 * commands return both the previous and the new configuration alongside the result.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateEmailNotificationsConfigCommand : ICommand<UpdateEmailNotificationsConfigDto>
    {
    }

    public interface IUpdateRetentionConfigCommand : ICommand<UpdateRetentionConfigDto>
    {
    }

    public interface IUpdateSecurityChecklistItemCommand : ICommand<UpdateSecurityChecklistItemDto>
    {
    }

    /// <summary>
    /// Replaces the whole e-mail notification configuration with one built from the parameters.
    /// Only the Id is taken from the stored copy.
    /// </summary>
    internal sealed class UpdateEmailNotificationsConfigCommand : IUpdateEmailNotificationsConfigCommand
    {
        private readonly IEmailNotificationsProvider _emailNotificationsProvider;
        private readonly EmailNotificationsConfigParameters _parameters;

        public UpdateEmailNotificationsConfigCommand(IEmailNotificationsProvider emailNotificationsProvider, EmailNotificationsConfigParameters parameters)
        {
            _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        public async Task<UpdateEmailNotificationsConfigDto> Execute(CancellationToken cancellationToken = default)
        {
            // With nothing stored yet (a fresh install), the first save creates the configuration.
            var initial = await _emailNotificationsProvider.GetFirst(cancellationToken).ConfigureAwait(false);
            // Reusing the stored Id keeps the record's identity. Every section is converted from
            // the parameters alone.
            var updated = new EmailNotificationsConfig
            {
                Id = initial?.Id ?? MongoDB.Bson.ObjectId.GenerateNewId().ToString(),
                GeneratedReportNotificationsConfig = GeneratedReportNotificationsConfigConverter.ToGeneratedReportNotificationsConfig(_parameters.GeneratedReportNotificationsConfig),
                UserRequestNotificationsConfig = UserRequestNotificationsConfigConverter.ToUserRequestNotificationsConfig(_parameters.UserRequestNotificationsConfig),
                BlockedFileNotificationsConfig = BlockedFileNotificationsConfigConverter.ToBlockedFileNotificationsConfig(_parameters.BlockedFileNotificationsConfig)
            };
            // Success is reported whenever Update completes without throwing.
            await _emailNotificationsProvider.Update(updated, cancellationToken).ConfigureAwait(false);

            return new UpdateEmailNotificationsConfigDto
            {
                Result = UpdateEmailNotificationsConfigDto.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                InitialEmailNotificationsConfig = initial,
                NewEmailNotificationsConfig = updated
            };
        }
    }

    /// <summary>
    /// Writes the retention settings through Upsert and reports Error when Upsert returns false.
    /// </summary>
    internal sealed class UpdateRetentionConfigCommand : IUpdateRetentionConfigCommand
    {
        private readonly IRetentionProvider _retentionProvider;
        private readonly RetentionConfigParameters _parameters;

        public UpdateRetentionConfigCommand(IRetentionProvider retentionProvider, RetentionConfigParameters parameters)
        {
            _retentionProvider = retentionProvider ?? throw new ArgumentNullException(nameof(retentionProvider));
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        public async Task<UpdateRetentionConfigDto> Execute(CancellationToken cancellationToken = default)
        {
            var initial = await _retentionProvider.GetFirst(cancellationToken).ConfigureAwait(false);
            // The Id stays null when nothing is stored. Unlike the e-mail command, no id is
            // generated here, so creating the first record rests on Upsert. ReportRetention in the
            // parameters must be non-null, because it is read without a check.
            var updated = new RetentionConfig
            {
                Id = initial?.Id,
                RetentionAuditDays = _parameters.RetentionAuditDays,
                ReportRetentionConfiguration = new ReportRetention
                {
                    IsEnabled = _parameters.ReportRetention.IsEnabled,
                    RetentionDays = _parameters.ReportRetention.RetentionDays
                }
            };

            var isUpdated = await _retentionProvider.Upsert(updated, cancellationToken).ConfigureAwait(false);
            // The shared Success or Error response supplies the Result, key and message. The
            // initial and new configurations are returned in both cases.
            var outcome = isUpdated ? RestResponse.Success : RestResponse.Error;
            return new UpdateRetentionConfigDto
            {
                Result = outcome.Result,
                ResponseKey = outcome.ResponseKey,
                ResponseMessage = outcome.ResponseMessage,
                InitialRetentionConfig = initial,
                NewRetentionConfig = updated
            };
        }
    }

    /// <summary>
    /// Switches one checklist item of an S3 storage's enabled checklist on or off.
    /// </summary>
    internal sealed class UpdateSecurityChecklistItemCommand : IUpdateSecurityChecklistItemCommand
    {
        private readonly IStorageProvider _storageProvider;
        private readonly ISecurityChecklistProvider _securityChecklistProvider;
        private readonly UpdateSecurityChecklistItemParameters _parameters;
        private readonly string _storageId;

        public UpdateSecurityChecklistItemCommand(IStorageProvider storageProvider, ISecurityChecklistProvider securityChecklistProvider,
            UpdateSecurityChecklistItemParameters parameters, string storageId)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _securityChecklistProvider = securityChecklistProvider ?? throw new ArgumentNullException(nameof(securityChecklistProvider));
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            // The storage id is stored without a null check and is used for both the storage
            // lookup and the checklist lookup.
            _storageId = storageId;
        }

        /// <summary>
        /// Each guard returns its own result code, in a fixed order: storage missing, storage not
        /// using the AwsSdk protocol, no checklist, checklist disabled, item not found. Once the
        /// storage is loaded it is returned in every response, failures included.
        /// </summary>
        public async Task<UpdateSecurityChecklistItemDto> Execute(CancellationToken cancellationToken = default)
        {
            var storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);
            if (storage == null)
            {
                return Failed(UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemStorageNotFound, null);
            }

            if (storage.StorageType.ProtocolType != StorageProtocolType.AwsSdk)
            {
                return Failed(UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemStorageNotOfTypeAmazonS3, storage);
            }

            var checklist = await _securityChecklistProvider.GetByStorageId(_storageId, cancellationToken).ConfigureAwait(false);
            if (checklist == null)
            {
                return Failed(UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemChecklistNotFound, storage);
            }

            if (!checklist.IsEnabled)
            {
                return Failed(UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemChecklistNotEnabled, storage);
            }

            // A null Items list is treated like a missing item. If ids repeat, the first match is
            // the one changed.
            var item = checklist.Items?.FirstOrDefault(i => i.Id == _parameters.Id);
            if (item == null)
            {
                return Failed(UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemCannotRetrieveItem, storage);
            }

            // The loaded item is changed in place, and only that item is sent to UpdateItem, keyed
            // by the checklist's Id.
            item.IsEnabled = _parameters.IsEnabled;
            // A false result reuses the CannotRetrieveItem code, so a failed save and a missing
            // item look the same to the caller.
            if (!await _securityChecklistProvider.UpdateItem(checklist.Id, item, cancellationToken).ConfigureAwait(false))
            {
                return Failed(UpdateSecurityChecklistItemDto.ResultType.FailedToUpdateSecurityChecklistItemCannotRetrieveItem, storage);
            }

            // The returned item is converted from the changed object, so it shows the new
            // IsEnabled value.
            return new UpdateSecurityChecklistItemDto
            {
                Result = UpdateSecurityChecklistItemDto.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                Item = SecurityChecklistItemToSecurityChecklistItemDtoConverter.Convert(item),
                Storage = storage
            };
        }

        /// <summary>
        /// All failures share the generic error key and message, and Result is what tells them
        /// apart. Storage is null only when the storage was not found.
        /// </summary>
        private static UpdateSecurityChecklistItemDto Failed(UpdateSecurityChecklistItemDto.ResultType result, Storage storage) => new()
        {
            Result = result,
            ResponseKey = RestResponse.Error.ResponseKey,
            ResponseMessage = RestResponse.Error.ResponseMessage,
            Storage = storage
        };
    }
}
