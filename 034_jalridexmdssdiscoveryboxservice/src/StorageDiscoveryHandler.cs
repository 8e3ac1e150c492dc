/*
 * Answers a storage-level discovery request. It lists the storage's Box users with an admin client
 * and returns one JSON folder descriptor per user as the subfolders to discover next. The
 * validator created from the storage message decides which users are listed.
 */
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.discovery.box.service;

internal sealed class StorageDiscoveryHandler : IStorageDiscoveryHandler
{
    private readonly IBoxClientFactory _clientFactory;
    private readonly IBoxValidatorFactory _boxValidatorFactory;

    public StorageDiscoveryHandler(IBoxClientFactory clientFactory, IBoxValidatorFactory boxValidatorFactory)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _boxValidatorFactory = boxValidatorFactory ?? throw new ArgumentNullException(nameof(boxValidatorFactory));
    }

    public async Task<DiscoveryRequestFinishedInformation> HandleStorageDiscoveryInformation(BoxStorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Client creation is outside the try, so its failures propagate as thrown.
        IBoxClient client = await _clientFactory.CreateAdminClient(storageMessage.BoxStorageCredentials, cancellationToken).ConfigureAwait(false);

        List<string> userIds;
        try
        {
            var users = await _boxValidatorFactory.CreateBoxValidator(storageMessage).GetUsers(client, cancellationToken).ConfigureAwait(false);
            userIds = users.Select(o => o.Id).ToList();
        }
        catch (BoxSdkRequestException exception)
        {
            // Only BoxSdkRequestException is caught here. It is logged with the storage's
            // structured log template and rethrown as DiscoveryException naming the storage. Other
            // errors pass through.
            TemplateLog logMessage = storageMessage.GetLogInfo();
            Log.Error(exception, $"Failed to retrieve the users from storage {logMessage.Template}.",
                logMessage.DataObjects);

            throw new DiscoveryException($"Failed to retrieve the users from storage {storageMessage.Name}.", exception);
        }

        List<string> subFolders = new();
        foreach (string userId in userIds)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Each user id becomes a serialized BoxDirectoryDetails, and a null serialization is
            // added as an empty string. With no users the list stays empty, so no child jobs
            // follow.
            string subFolder = JsonParser<BoxDirectoryDetails>.Serialize(new BoxDirectoryDetails(userId)) ?? string.Empty;
            subFolders.Add(subFolder);
        }

        // The StorageDiscoveryCompleted state with subfolders tells the finished handler to queue one job per entry.
        return new DiscoveryRequestFinishedInformation(
            DiscoveryRequestFinishedState.StorageDiscoveryCompleted,
            string.Empty,
            subFolders);
    }
}
