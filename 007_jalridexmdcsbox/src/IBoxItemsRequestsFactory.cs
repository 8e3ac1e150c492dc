/*
 * Declares builders for single item requests: finding files by path or folders by name, fetching
 * an item or a file by ID, and fetching folder items selected by limit and offset.
 */
using System.Collections.Generic;

namespace jalridex.mdcs.box;

public interface IBoxItemsRequestsFactory
{
    IBoxFilesFinder FindFiles(IBoxClient userClient, string filePath);
    
    IBoxFoldersFinder FindFolders(IBoxClient userClient, string folderName);

    IBoxFolderRetriever RetrieveItem(IBoxClient userClient, string itemId);

    IBoxSingleObjectRetriever RetrieveFile(IBoxClient userClient, string fileId);

    IBoxFolderItemsRetriever RetrieveFolderItems(IBoxClient userClient, string folderId, IEnumerable<string>? fields,
        int limit, int offset);
}
