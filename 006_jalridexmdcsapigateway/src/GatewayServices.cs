/*
 * Small gateway services and helpers. They list the storages bound to a core pool, load the
 * current user for auditing, check S3 credentials and publish core pool changes. They also check
 * id lists and parse dates as UTC. The services take their dependency in the constructor and
 * reject null.
 */
using MongoDB.Bson;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class CorePoolStorageUsageRetriever : ICorePoolStorageUsageRetriever
    {
        private readonly IStorageProvider _storageProvider;

        public CorePoolStorageUsageRetriever(IStorageProvider storageProvider) =>
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));

        /// <summary>
        /// Returns a materialized list holding only the id and name of each storage.
        /// </summary>
        public async Task<IEnumerable<StorageLiteDto>> GetStorageUnitsLinkedByCorePool(string corePoolId, CancellationToken cancellationToken) =>
            (await _storageProvider.GetAllByCorePoolId(corePoolId, cancellationToken).ConfigureAwait(false))
            .Select(s => new StorageLiteDto { Id = s.Id, Name = s.Name }).ToList();
    }

    internal sealed class AuditorHelper : IAuditorHelper
    {
        private readonly IUserProvider _userProvider;

        public AuditorHelper(IUserProvider userProvider) =>
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));

        /// <summary>
        /// A null or empty id returns a completed null task without querying the user provider.
        /// </summary>
        public Task<User> GetCurrentUser(string currentUserId) =>
            string.IsNullOrEmpty(currentUserId) ? Task.FromResult<User>(null) : _userProvider.GetById(currentUserId);
    }

    /// <summary>
    /// With an IAM role no keys are needed; otherwise both keys must be given.
    /// </summary>
    internal sealed class AmazonS3CredentialsValidator : IAmazonS3CredentialsValidator
    {
        /// <summary>
        /// Example: no IAM role with key id "k" and a blank secret returns true, meaning invalid.
        /// With the IAM role, any keys, even none, return false.
        /// </summary>
        public bool AreCredentialsInvalid(bool useIamRole, string accessKeyId, string secretAccessKey) =>
            !useIamRole && (string.IsNullOrWhiteSpace(accessKeyId) || string.IsNullOrWhiteSpace(secretAccessKey));
    }

    /// <summary>
    /// Tells the load balancer that a core pool changed, through the older bus.
    /// </summary>
    internal sealed class CorePoolEventPublisher : ICorePoolEventPublisher
    {
        private readonly IEventBusService _eventBus;

        public CorePoolEventPublisher(IEventBusService eventBus) =>
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        public Task PublishCorePoolUpdatedEvent(string corePoolId, CancellationToken cancellationToken = default) =>
            Publish(corePoolId, CorePoolUpdateType.Update, cancellationToken);

        public Task PublishCorePoolAddedEvent(string corePoolId, CancellationToken cancellationToken = default) =>
            Publish(corePoolId, CorePoolUpdateType.Add, cancellationToken);

        public Task PublishCorePoolDeletedEvent(string corePoolId, CancellationToken cancellationToken = default) =>
            Publish(corePoolId, CorePoolUpdateType.Delete, cancellationToken);

        /// <summary>
        /// All three events share one event type and differ only in their CorePoolUpdateType.
        /// </summary>
        private Task Publish(string corePoolId, CorePoolUpdateType updateType, CancellationToken cancellationToken) =>
            _eventBus.Publish(new eventbus.CorePoolUpdatedEvent { CorePoolId = corePoolId, CorePoolUpdateType = updateType }, cancellationToken);
    }

    internal static class ListValidator
    {
        /// <summary>
        /// Null or empty input fails. Every id must parse as a MongoDB ObjectId, so one bad id
        /// fails the whole list. The sequence may be enumerated more than once.
        /// </summary>
        internal static bool IsListNotEmptyAndContainsValidIds(IEnumerable<string> ids) =>
            ids != null && ids.Any() && ids.All(id => ObjectId.TryParse(id, out _));
    }

    internal static class DateParser
    {
        /// <summary>
        /// Reads an ISO 8601 date or date-time as UTC.
        /// </summary>
        internal static DateTime Parse(string date) =>
            DateTime.Parse(date, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
    }
}
