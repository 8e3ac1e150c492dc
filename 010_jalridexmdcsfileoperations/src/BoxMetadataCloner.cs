/*
 * Copies every metadata instance of one Box file onto another, reading through the source user's
 * client and writing through the destination user's client. All instances are read and converted
 * before any write. Each instance's scope and template come from its $scope and $template entries,
 * and every $-prefixed key is dropped from the values. Instances are then created one at a time on
 * the destination file.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations;

public sealed class BoxMetadataCloner : IBoxMetadataCloner
{
  private readonly IBoxFileOperationsRequestsFactory _boxFileOperationsRequestsFactory;

  public BoxMetadataCloner(IBoxFileOperationsRequestsFactory boxFileOperationsRequestsFactory)
  {
    _boxFileOperationsRequestsFactory = boxFileOperationsRequestsFactory ??
                                        throw new ArgumentNullException(nameof(boxFileOperationsRequestsFactory));
  }


  public async Task CopyBoxMetadata(IBoxClient sourceUserClient, IBoxClient destinationUserClient, string sourceFileId,
    string destinationFileId, CancellationToken cancellationToken = default)
  {
    cancellationToken.ThrowIfCancellationRequested();
    var boxFileMetadataList = await GetFileMetadata(sourceUserClient, sourceFileId, cancellationToken)
      .ConfigureAwait(false);

    await WriteFileMetadata(destinationUserClient, destinationFileId, boxFileMetadataList, cancellationToken)
      .ConfigureAwait(false);
  }

  private async Task<IEnumerable<BoxFileMetadata>> GetFileMetadata(IBoxClient userClient, string fileId,
    CancellationToken cancellationToken = default)
  {
    cancellationToken.ThrowIfCancellationRequested();
    var fileMetadata = await _boxFileOperationsRequestsFactory.GetFileMetadata(userClient, fileId)
      .Execute(cancellationToken)
      .ConfigureAwait(false);

    return GetBoxFileMetadataList(fileMetadata);
  }

  private static IEnumerable<BoxFileMetadata> GetBoxFileMetadataList(
    BoxMetadataTemplateCollection<Dictionary<string, object>> fileMetadata)
  {
    List<BoxFileMetadata> boxFileMetadataList = new();
    // A file with no metadata entries yields an empty list, so nothing is written.
    foreach (var entry in fileMetadata.Entries)
    {
      BoxFileMetadata boxFileMetadata = new();
      try
      {
        boxFileMetadata.Scope = GetMetadataScope(entry);
        boxFileMetadata.Template = GetMetadataTemplate(entry);
      }
      catch (MissingBoxMetadataValueException e)
      {
        // A missing $scope or $template stops the whole copy before anything is written to the
        // destination.
        throw BoxMetadataClonerException(e);
      }

      boxFileMetadata.MetadataValues = ExcludeBuiltInMetadataProperties(entry);

      boxFileMetadataList.Add(boxFileMetadata);
    }

    return boxFileMetadataList;
  }

  private async Task WriteFileMetadata(IBoxClient userClient, string fileId,
    IEnumerable<BoxFileMetadata> boxFileMetadataList, CancellationToken cancellationToken = default)
  {
    cancellationToken.ThrowIfCancellationRequested();
    // Creates one instance per request. A failure partway through leaves the earlier instances in
    // place on the destination file.
    foreach (var boxFileMetadata in boxFileMetadataList)
    {
      await _boxFileOperationsRequestsFactory
        .CreateFileMetadata(userClient, fileId, boxFileMetadata)
        .Execute(cancellationToken)
        .ConfigureAwait(false);
    }
  }

  private static string GetMetadataScope(Dictionary<string, object> metadata)
  {
    // When the key is absent, SingleOrDefault yields a default pair whose Value is null. A value
    // that is not a string makes the cast throw.
    var scope = (string)metadata.SingleOrDefault(e => string.Equals(e.Key, "$scope")).Value;
    if (scope is null)
    {
      throw new MissingBoxMetadataValueException("The value of the $scope property is missing.");
    }

    // Any scope containing "enterprise" in any case, such as "enterprise_12345", maps to
    // "enterprise"; every other scope maps to "global".
    return scope.Contains("enterprise", StringComparison.InvariantCultureIgnoreCase) ? "enterprise" : "global";
  }

  private static string GetMetadataTemplate(Dictionary<string, object> metadata)
  {
    var template = (string)metadata.SingleOrDefault(e => string.Equals(e.Key, "$template")).Value;
    if (template is null)
    {
      throw new MissingBoxMetadataValueException("The value of the $template property is missing");
    }

    return template;
  }

  private static BoxMetadataClonerException BoxMetadataClonerException(Exception innerException)
  {
    return new BoxMetadataClonerException("Failed to copy metadata from one file to another.", innerException);
  }

  private static Dictionary<string, object> ExcludeBuiltInMetadataProperties(Dictionary<string, object> metadata)
  {
    // Keeps only the template's own fields; for example, {"$scope": s, "$template": t, "status":
    // "x"} becomes {"status": "x"}.
    return metadata.Where(e => !e.Key.StartsWith('$')).ToDictionary(e => e.Key, e => e.Value);
  }
}
