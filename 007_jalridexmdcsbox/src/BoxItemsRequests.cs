/*
 * Resolves Box items by ID, by configured folder path or by file path, and pages through folder
 * contents. Each API call is a request object from the factory, run through Execute. Path lookups
 * fetch the root folder (ID "0") to build a full path string and compare it exactly with
 * GetFullPath() of search results. A BoxItemsRequestException from a file or folder search is
 * logged and treated as no match, while failures in item or root lookups propagate.
 */
using Box.V2.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.box
{
    internal sealed class BoxItemsRequests : IBoxItemsRequests
    {
        private readonly IBoxItemsRequestsFactory _boxItemsRequestsFactory;

        internal BoxItemsRequests(IBoxItemsRequestsFactory boxItemsRequestsFactory)
        {
            _boxItemsRequestsFactory = boxItemsRequestsFactory ?? throw new ArgumentNullException(nameof(boxItemsRequestsFactory));
        }

        public async Task<BoxItem> GetBoxItemById(IBoxClient boxClient, string itemId, CancellationToken cancellation = default)
        {
            cancellation.ThrowIfCancellationRequested();
            // Builds a fresh request per call, so retries and error wrapping come from that
            // request.
            return await _boxItemsRequestsFactory.RetrieveItem(boxClient, itemId).Execute(cancellation).ConfigureAwait(false);
        }

        public async Task<BoxItem> GetBoxStorageConfiguredFolder(IBoxClient userClient, string boxFolderPath, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only the last segment is searched for; "Projects/Reports/" yields an empty name, so
            // the method returns null without calling Box.
            var folderName = Path.GetFileName(boxFolderPath);
            if (string.IsNullOrWhiteSpace(folderName))
            {
                return null;
            }

            var rootFolder = await GetBoxItemById(userClient, "0", cancellationToken).ConfigureAwait(false);
            // With root "All Files" and path "Projects/Reports", this becomes "/All
            // Files/Projects/Reports".
            var finalPath = ParseBoxFolderPath(rootFolder.Name, boxFolderPath);
            var folders = await QueryBoxFolders(userClient, folderName, cancellationToken).ConfigureAwait(false);
            // Ordinal, case-sensitive comparison; returns the first exact match, or null if none
            // or if the search failed.
            return folders.FirstOrDefault(o => string.Equals(o.GetFullPath(), finalPath));
        }

        internal static string ParseBoxFolderPath(string rootFolderName, string path)
        {
            path = AddSlashIfNecessary(path);
            return AddRootNameIfNecessary(rootFolderName, path);
        }

        internal static string ParseBoxFilePath(string rootFolderName, string filePath, string configuredFolderPath)
        {
            // True when filePath has no directory part, for example "a.pdf".
            var filePathIsFileName = string.Equals(Path.GetFileName(filePath), filePath);
            var hasConfiguredFolderPath = !string.IsNullOrWhiteSpace(configuredFolderPath);
            if (filePathIsFileName && !hasConfiguredFolderPath)
            {
                // An empty result tells SearchForFile to match by file name alone.
                return string.Empty;
            }

            filePath = AddSlashIfNecessary(filePath);
            configuredFolderPath = AddSlashIfNecessary(configuredFolderPath);

            // With configured folder "Shared/Docs" and file "a.pdf", the result is
            // "/Shared/Docs/a.pdf", with no root name added; with no folder and "x/a.pdf", it
            // becomes "/All Files/x/a.pdf".
            return !hasConfiguredFolderPath
                ? AddRootNameIfNecessary(rootFolderName, filePath)
                : configuredFolderPath + filePath;
        }

        /// <summary>
        /// Streams folder contents one page at a time, requesting up to limit entries at each
        /// offset.
        /// </summary>
        public async IAsyncEnumerable<IList<BoxItem>> GetFolderItems(IBoxClient boxClient, string folderId, IEnumerable<string> fields = null, int limit = 100, [EnumeratorCancellation] CancellationToken cancellation = default)
        {
            cancellation.ThrowIfCancellationRequested();
            var offset = 0;
            var requestedFields = fields?.ToList();

            while (true)
            {
                cancellation.ThrowIfCancellationRequested();

                // Offset 300000 is still requested; only the next step past it stops paging, and
                // the stop is logged as an error.
                if (offset > 300000)
                {
                    ServiceLogger.LogError(LoggerName.MDCSBoxService, $"The maximum value for offset-based pagination of {300000} has been exceeded");
                    yield break;
                }

                BoxCollection<BoxItem> boxFolder;
                using (var workTimeScheduled = TimeMeasure.Start($"Retrieve folder (ID: {folderId}, offset: {offset}, limit: {limit})", LoggerName.MDCSBoxService))
                {
                    boxFolder = await _boxItemsRequestsFactory.RetrieveFolderItems(boxClient, folderId, requestedFields, limit, offset).Execute(cancellation).ConfigureAwait(false);
                }
                // The offset moves forward before the page is yielded, so the stop check below
                // uses the next start position.
                offset += limit;

                yield return boxFolder.Entries;

                // With limit 100 and TotalCount 250, offsets 0, 100 and 200 are fetched and paging
                // stops at 300; with TotalCount 200, a page at offset 200 is also fetched before
                // stopping.
                if (offset > boxFolder.TotalCount)
                {
                    yield break;
                }
            }
        }

        public async Task<BoxItem> SearchForFile(string filePath, BoxStorage boxStorage, IBoxClient userClient, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The whole filePath is the search query; an empty result returns null before the root
            // folder is fetched.
            var matchingFiles = await QueryBoxFiles(userClient, filePath, cancellationToken).ConfigureAwait(false);
            var fileList = matchingFiles.ToList();
            if (!fileList.Any())
            {
                return null;
            }

            var boxRootFolder = await GetBoxItemById(userClient, "0", cancellationToken).ConfigureAwait(false);
            // Reads boxStorage.Source.FolderPath directly, so boxStorage and its Source must be
            // non-null.
            var fullPathToFile = ParseBoxFilePath(boxRootFolder.Name, filePath, boxStorage.Source.FolderPath);
            var noFolderSet = string.IsNullOrWhiteSpace(fullPathToFile);
            var fileName = Path.GetFileName(filePath);
            // With no folder context, any file with the same name matches; otherwise both name and
            // full path must match exactly.
            return noFolderSet
                ? fileList.Find(o => string.Equals(o.Name, fileName))
                : fileList.Find(o => string.Equals(o.Name, fileName) && string.Equals(o.GetFullPath(), fullPathToFile));
        }

        private async Task<IEnumerable<BoxItem>> QueryBoxFiles(IBoxClient userClient, string filePath, CancellationToken cancellation = default)
        {
            cancellation.ThrowIfCancellationRequested();
            try
            {
                // Search failures are logged and turned into an empty list, so the caller sees
                // "not found" rather than an exception.
                return await _boxItemsRequestsFactory.FindFiles(userClient, filePath).Execute(cancellation).ConfigureAwait(false);
            }
            catch (BoxItemsRequestException e)
            {
                ServiceLogger.LogException(LoggerName.MDCSBoxService, e.Message, e);
                return Enumerable.Empty<BoxItem>();
            }
        }

        private async Task<IEnumerable<BoxItem>> QueryBoxFolders(IBoxClient userClient, string folderName, CancellationToken cancellation = default)
        {
            cancellation.ThrowIfCancellationRequested();
            try
            {
                // The timing scope lasts to the end of the try block, so it covers the awaited
                // search.
                using var time = TimeMeasure.Start(nameof(QueryBoxFolders), LoggerName.MDCSBoxService);
                return await _boxItemsRequestsFactory.FindFolders(userClient, folderName).Execute(cancellation).ConfigureAwait(false);
            }
            catch (BoxItemsRequestException e)
            {
                ServiceLogger.LogException(LoggerName.MDCSBoxService, e.Message, e);
                return Enumerable.Empty<BoxItem>();
            }
        }

        private static string AddRootNameIfNecessary(string rootFolderName, string path)
        {
            // Ordinal prefix test; a path already starting with "/" plus the root name is left
            // unchanged.
            return (path.StartsWith("/" + rootFolderName, StringComparison.Ordinal) ? string.Empty : "/" + rootFolderName) + path;
        }

        private static string AddSlashIfNecessary(string path)
        {
            // Null or whitespace paths are returned unchanged; any other path gets exactly one
            // leading slash if it lacks one.
            if (!path.IsNullOrWhiteSpace() && !path.StartsWith("/", StringComparison.Ordinal))
                path = "/" + path;
            return path;
        }
    }
}
