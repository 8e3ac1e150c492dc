/*
 * Declares one interface per Box operation, each only fixing the result type of
 * IStorageApiRequest<T> so callers can depend on a single operation. The two internal retry-policy
 * interfaces have the same method shape but are distinct types, so each can be bound to its own
 * implementation.
 */
using System.Net;
using Box.V2.Models;
using Polly.Retry;

namespace jalridex.mdcs.box;

// The request objects the factories hand out, each run through IStorageApiRequest<T>.Execute.

public interface IBoxAllGroupsRetriever : IStorageApiRequest<IEnumerable<BoxGroup>> { }

public interface IBoxGroupMembersRetriever : IStorageApiRequest<IEnumerable<BoxUser>> { }

public interface IBoxCurrentUserRetriever : IStorageApiRequest<BoxUser> { }

public interface IBoxEnterpriseUsersRetriever : IStorageApiRequest<IEnumerable<BoxUser>> { }

public interface IBoxUserRetriever : IStorageApiRequest<BoxUser> { }

public interface IBoxFilesFinder : IStorageApiRequest<IEnumerable<BoxItem>> { }

public interface IBoxFoldersFinder : IStorageApiRequest<IEnumerable<BoxItem>> { }

public interface IBoxFolderRetriever : IStorageApiRequest<BoxItem> { }

/// <summary>
/// Unlike the finders, the folder-items result keeps Box's collection wrapper rather than a plain
/// sequence.
/// </summary>
public interface IBoxFolderItemsRetriever : IStorageApiRequest<BoxCollection<BoxItem>> { }

public interface IBoxFolderCreator : IStorageApiRequest<string> { }

public interface IBoxSingleObjectRetriever : IStorageApiRequest<BoxFile> { }

public interface IBoxItemDownloader : IStorageApiRequest<Stream> { }

public interface IBoxItemUploader : IStorageApiRequest<BoxFile> { }

public interface IBoxItemDeleter : IStorageApiRequest<DeleteBoxItemResult> { }

public interface IBoxItemPurger : IStorageApiRequest<DeleteBoxItemResult> { }

public interface IBoxItemInformationUpdater : IStorageApiRequest<BoxFile> { }

/// <summary>
/// Metadata reads return Box's template collection of string-keyed dictionaries, while the creator
/// returns a single dictionary.
/// </summary>
public interface IBoxItemMetadataRetriever : IStorageApiRequest<BoxMetadataTemplateCollection<Dictionary<string, object>>> { }

public interface IBoxItemMetadataCreator : IStorageApiRequest<Dictionary<string, object>> { }

internal interface IBoxLongRetryPolicy
{
    /// <summary>
    /// Returns an AsyncRetryPolicy built for the given set of HTTP status codes.
    /// </summary>
    AsyncRetryPolicy CreateRetryPolicy(IEnumerable<HttpStatusCode> ignoredErrorCodes);
}

internal interface IBoxShortRetryPolicy
{
    AsyncRetryPolicy CreateRetryPolicy(IEnumerable<HttpStatusCode> ignoredErrorCodes);
}
