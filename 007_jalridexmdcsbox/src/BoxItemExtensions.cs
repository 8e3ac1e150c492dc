/*
 * Derives full paths, parent IDs and item kinds from Box items. GetFullPath uses GetParentId to
 * detect items directly under the root, whose ID is "0".
 */
using System;
using System.Linq;
using System.Text;
using Box.V2.Models;

namespace jalridex.mdcs.box;

public static class BoxItemExtensions
{
    public static string GetFullPath(this BoxItem item)
    {
        var pathBuilder = new StringBuilder();
        // Without a path collection, the owner name is put first and no leading slash is added:
        // owner Owner and name a.txt give Owner/a.txt.
        if (item.PathCollection == null)
        {
            pathBuilder.Append(item.OwnedBy.Name).Append('/').Append(item.Name);
            return pathBuilder.ToString();
        }

        // For an item directly under the root, only the first entry is used: entries [A, B] with
        // parent 0 give /A/a.txt, not /A/B/a.txt.
        if (item.GetParentId() == "0" && item.PathCollection.Entries.Any())
        {
            return GetFileFromRootPath(item, pathBuilder);
        }

        // This general case is also reached when there are no entries: entries [A, B] give
        // /A/B/a.txt, and no entries give /a.txt.
        foreach (var entry in item.PathCollection.Entries)
        {
            pathBuilder.Append('/').Append(entry.Name);
        }

        pathBuilder.Append('/').Append(item.Name);
        return pathBuilder.ToString();
    }

    private static string GetFileFromRootPath(BoxItem item, StringBuilder pathBuilder)
    {
        var fileOwnerName = item.PathCollection.Entries[0].Name;
        return pathBuilder
            .Append('/')
            .Append(fileOwnerName).Append('/')
            .Append(item.Name)
            .ToString();
    }

    public static string GetParentId(this BoxItem item)
    {
        if (item.Parent != null)
        {
            return item.Parent.Id;
        }

        if (item.PathCollection == null)
        {
            return "0";
        }

        var lastEntry = item.PathCollection.Entries.LastOrDefault();
        return lastEntry == null ? "0" : lastEntry.Id;
    }

    /// <summary>
    /// This and the two checks below return false for a null item and match the type name exactly
    /// and case-sensitively.
    /// </summary>
    public static bool IsItemFolder(this BoxItem item)
    {
        return string.Equals(item?.Type, "folder");
    }

    public static bool IsItemWebLink(this BoxItem item)
    {
        return string.Equals(item?.Type, "web_link");
    }

    public static bool IsItemFile(this BoxItem item)
    {
        return string.Equals(item?.Type, "file");
    }
}
