/*
 * Copies every metadata instance on one Box object to another; reading and writing each use their
 * own client, so source and destination may belong to different users. CopyMetadata first reads
 * the whole source list through the request factory. Each instance dictionary becomes a
 * BoxFileMetadata with scope, template and plain values. Only then is the list written to the
 * destination, one request per instance. A missing $scope or $template aborts before anything is
 * written.
 */
using Box.V2.Models;

namespace jalridex.mdcs.box;

public sealed class BoxMetadataService : IBoxMetadataService
{
    private readonly IBoxObjectOperationsRequestsFactory _boxObjectOperationsRequestsFactory;

    public BoxMetadataService(IBoxObjectOperationsRequestsFactory boxObjectOperationsRequestsFactory)
    {
        _boxObjectOperationsRequestsFactory = boxObjectOperationsRequestsFactory
            ?? throw new ArgumentNullException(nameof(boxObjectOperationsRequestsFactory));
    }

    public async Task CopyMetadata(
        IBoxClient sourceUserClient,
        IBoxClient destinationUserClient,
        string sourceObjectId,
        string destinationObjectId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Reading finishes before any write, so a bad source instance leaves the destination
        // untouched; a failed write, though, keeps the instances already written.
        var boxObjectMetadataList = await GetObjectMetadata(sourceUserClient, sourceObjectId, cancellationToken)
            .ConfigureAwait(false);

        await WriteObjectMetadata(destinationUserClient, destinationObjectId, boxObjectMetadataList, cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task<IEnumerable<BoxFileMetadata>> GetObjectMetadata(
        IBoxClient userClient,
        string objectId,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        BoxMetadataTemplateCollection<Dictionary<string, object>> objectMetadata = await _boxObjectOperationsRequestsFactory
            .GetObjectMetadata(userClient, objectId)
            .Execute(cancellationToken)
            .ConfigureAwait(false);

        // A null response is treated as no metadata, so nothing gets copied.
        if(objectMetadata == null)
        {
            return new List<BoxFileMetadata>();
        }

        var boxObjectMetadataList = new List<BoxFileMetadata>();

        // Each entry is one instance as a flat property-name-to-value dictionary, where $-prefixed
        // keys hold Box's own fields.
        foreach(var metadata in objectMetadata.Entries)
        {
            var boxObjectMetadata = new BoxFileMetadata();
            try
            {
                // "$scope" is a special metadata property containing the metadata scope information
                boxObjectMetadata.Scope = GetMetadataScope(metadata);

                // "$template" Is a special metadata property containing the metadata "template" value
                boxObjectMetadata.Template = GetMetadataTemplate(metadata);
            }
            catch(MissingBoxMetadataValueException e)
            {
                // Only the missing-value case is wrapped; other exceptions propagate unchanged.
                throw BoxMetadataClonerException(e);
            }

            // The rest of metadata properties
            boxObjectMetadata.MetadataValues = ExcludeBuiltInMetadataProperties(metadata);

            boxObjectMetadataList.Add(boxObjectMetadata);
        }

        return boxObjectMetadataList;
    }

    private async Task WriteObjectMetadata(IBoxClient userClient,
        string objectId,
        IEnumerable<BoxFileMetadata> boxObjectMetadataList,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        foreach(var boxObjectMetadata in boxObjectMetadataList)
        {
            // Metadata could only be applied to one instance at a time
            // https://developer.box.com/smart-content/setting/set-up-metadata-instances/

            await _boxObjectOperationsRequestsFactory.CreateObjectMetadata(userClient, objectId, boxObjectMetadata)
                .Execute(cancellationToken)
                .ConfigureAwait(false);
        }
    }

    private static string GetMetadataScope(Dictionary<string, object> metadata)
    {
        // An absent key yields the default pair whose Value is null, which is then reported as
        // missing. Keys are matched ordinally, and a Dictionary cannot hold duplicates, so
        // SingleOrDefault never finds two.
        string? scope = (string?)metadata.SingleOrDefault(e => string.Equals(e.Key, "$scope")).Value;

        if(scope == null)
        {
            throw new MissingBoxMetadataValueException("The value of the $scope property is missing.");
        }

        // Example: "enterprise_123" or "Enterprise_9" gives "enterprise"; "global" or any value
        // without that word gives "global".
        return scope.Contains("enterprise", StringComparison.InvariantCultureIgnoreCase) ? "enterprise" : "global";
    }

    private static string GetMetadataTemplate(Dictionary<string, object> metadata)
    {
        string? template = (string?)metadata.SingleOrDefault(e => string.Equals(e.Key, "$template")).Value;

        return template ?? throw new MissingBoxMetadataValueException("The value of the $template property is missing");
    }

    private static BoxMetadataClonerException BoxMetadataClonerException(Exception innerException) =>
        new ("Failed to copy metadata from one object to another.", innerException);

    /// <summary>
    /// Example: {"$scope":..., "$template":..., "owner":"x"} becomes {"owner":"x"}; any other key
    /// starting with '$' is dropped too, and the values are kept as they are.
    /// </summary>
    private static Dictionary<string, object> ExcludeBuiltInMetadataProperties(Dictionary<string, object> metadata) =>
        metadata.Where(e => !e.Key.StartsWith('$'))
            .ToDictionary(e => e.Key, e => e.Value);
}
