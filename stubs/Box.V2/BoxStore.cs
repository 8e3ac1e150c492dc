// Stands in for the Box SDK (Box.V2): the Box cloud of one enterprise, kept in a local folder and seen
// as one user. Layout under $BOX_STUB_ROOT (default <temp>/box-stub)/<enterpriseId>/:
//   users/<id>.json     a user (name, login, status)
//   groups/<id>.json    a group: id, name, member_ids
//   items/<id>.json     a file or folder: name, parent, owner, dates, size, sha1, item_status
//   content/<id>        a file's bytes;   metadata/<id>.json   a file's metadata instances
// Folder "0" is each user's root ("All Files"); users see only the items they own.
using System.Net;
using System.Security.Cryptography;
using Box.V2.Exceptions;
using Box.V2.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Box.V2;

internal sealed class BoxStore
{
    internal const string RootId = "0";
    private const string RootName = "All Files";
    private const string Trashed = "trashed";
    private const string ServiceLoginDomain = "@boxdevedition.com";

    private static readonly JsonSerializerSettings Json = new()
    {
        DateParseHandling = DateParseHandling.None,
        NullValueHandling = NullValueHandling.Ignore
    };

    private readonly string _dir;

    internal BoxStore(string enterpriseId, string userId = null)
    {
        var root = Environment.GetEnvironmentVariable("BOX_STUB_ROOT");
        _dir = Path.Combine(string.IsNullOrWhiteSpace(root) ? Path.Combine(Path.GetTempPath(), "box-stub") : root,
            enterpriseId);
        foreach (var kind in new[] { "users", "groups", "items", "content", "metadata" })
        {
            Directory.CreateDirectory(Path.Combine(_dir, kind));
        }

        EnterpriseId = enterpriseId;
        UserId = userId;
    }

    internal string EnterpriseId { get; }
    internal string UserId { get; }

    internal static BoxException NotFound(string kind, string id) =>
        BoxException.Of(HttpStatusCode.NotFound, "not_found", $"Not Found: {kind} {id}");

    internal static BoxCollection<T> Page<T>(List<T> all, int offset, int limit, bool autoPaginate) where T : class =>
        new()
        {
            Entries = all.Skip(offset).Take(autoPaginate ? int.MaxValue : limit).ToList(),
            TotalCount = all.Count,
            Offset = offset,
            Limit = limit
        };

    internal string EnsureServiceAccount(string clientId)
    {
        var id = "sa_" + clientId;
        var path = PathOf("users", id);
        if (!File.Exists(path))
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(new BoxUser
            {
                Id = id, Type = "user", Name = "AutomationUser_" + clientId,
                Login = "AutomationUser_" + clientId + ServiceLoginDomain, Status = "active"
            }, Json));
        }

        return id;
    }

    internal BoxUser User(string id)
    {
        var user = Read<BoxUser>(PathOf("users", id));
        if (user != null)
        {
            user.SpaceUsed = SpaceByOwner().GetValueOrDefault(id);
        }

        return user;
    }

    /// <summary>Managed users only: service accounts and app users (boxdevedition logins) are left out.</summary>
    internal List<BoxUser> EnterpriseUsers(string filterTerm)
    {
        var space = SpaceByOwner();
        return Directory.GetFiles(Path.Combine(_dir, "users"), "*.json").Select(Read<BoxUser>)
            .Where(u => u != null && u.Login?.EndsWith(ServiceLoginDomain, StringComparison.OrdinalIgnoreCase) != true)
            .Where(u => string.IsNullOrEmpty(filterTerm) || StartsWith(u.Name, filterTerm) || StartsWith(u.Login, filterTerm))
            .Select(u => { u.SpaceUsed = space.GetValueOrDefault(u.Id); return u; })
            .OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase).ThenBy(u => u.Id, StringComparer.Ordinal)
            .ToList();
    }

    internal List<BoxGroup> Groups(string filterTerm) =>
        Directory.GetFiles(Path.Combine(_dir, "groups"), "*.json").Select(Read<GroupRecord>)
            .Where(g => g != null && (string.IsNullOrEmpty(filterTerm) || StartsWith(g.Name, filterTerm)))
            .OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
            .Select(g => new BoxGroup { Id = g.Id, Type = "group", Name = g.Name })
            .ToList();

    internal List<BoxGroupMembership> Memberships(string groupId)
    {
        var record = Read<GroupRecord>(PathOf("groups", groupId)) ?? throw NotFound("group", groupId);
        var group = new BoxGroup { Id = record.Id, Type = "group", Name = record.Name };
        // Membership ids are built from the group and user ids rather than assigned by Box, and
        // the list is never paged.
        return record.MemberIds.Select(User).Where(u => u != null)
            .Select(u => new BoxGroupMembership { Id = group.Id + "_" + u.Id, Type = "group_membership", User = u, Group = group })
            .ToList();
    }

    /// <summary>An active (or, with trashed set, a trashed) item of type T that the user owns, else 404.</summary>
    internal T Item<T>(string id, bool trashed = false) where T : BoxItem
    {
        var item = id == RootId
            ? new BoxFolder { Id = RootId, Type = "folder", Name = RootName, OwnedBy = new BoxUser { Id = UserId } }
            : ReadItem(PathOf("items", id));
        if (item is not T found || found.OwnedBy?.Id != UserId || (found.ItemStatus == Trashed) != trashed)
        {
            throw NotFound(typeof(T) == typeof(BoxFolder) ? "folder" : "file", id);
        }

        return Complete(found);
    }

    /// <summary>Folders first, then files, each by name.</summary>
    internal List<BoxItem> Children(string folderId)
    {
        Item<BoxFolder>(folderId);
        return MyItems().Where(i => i.Parent?.Id == folderId)
            .OrderBy(i => i.Type == "folder" ? 0 : 1).ThenBy(i => i.Name, StringComparer.OrdinalIgnoreCase)
            .Select(Complete).ToList();
    }

    /// <summary>
    /// Only names are matched, as a substring, and new items are found at once. Box search also
    /// matches content and other fields, and indexes new items after a delay.
    /// </summary>
    internal List<BoxItem> Search(string query, string type) =>
        MyItems().Where(i => (type == null || i.Type == type) && i.Name.Contains(query ?? string.Empty, StringComparison.OrdinalIgnoreCase))
            .OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase).ThenBy(i => i.Id, StringComparer.Ordinal)
            .Select(Complete).ToList();

    internal BoxFolder CreateFolder(string name, string parentId)
    {
        CheckFreeName<BoxFolder>(parentId, name, null);
        // Folder size is stored as zero and never updated, where Box reports the total size of the
        // folder's contents.
        var folder = NewItem(new BoxFolder { Type = "folder", Size = 0 }, name, parentId);
        Save(folder);
        return Item<BoxFolder>(folder.Id);
    }

    internal BoxFile Upload(string name, string parentId, Stream stream)
    {
        CheckFreeName<BoxFile>(parentId, name, null);
        return WriteContent(NewItem(new BoxFile { Type = "file" }, name, parentId), stream);
    }

    /// <summary>Replaces a file's content by a new version: the same id, a new size, hash and modification time.</summary>
    internal BoxFile UploadVersion(string fileId, Stream stream)
    {
        var file = Item<BoxFile>(fileId);
        file.ModifiedAt = file.ContentModifiedAt = DateTime.UtcNow;
        file.ModifiedBy = new BoxUser { Id = UserId, Type = "user" };
        // The old content file is overwritten and no earlier version is kept, unlike Box's version
        // history.
        return WriteContent(file, stream);
    }

    private BoxFile WriteContent(BoxFile file, Stream stream)
    {
        using (var target = File.Create(PathOf("content", file.Id, string.Empty)))
        using (var sha1 = IncrementalHash.CreateHash(HashAlgorithmName.SHA1))
        {
            var buffer = new byte[81920];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, read);
                sha1.AppendData(buffer, 0, read);
            }

            file.Size = target.Length;
            file.Sha1 = Convert.ToHexString(sha1.GetHashAndReset()).ToLowerInvariant();
        }

        Save(file);
        return Item<BoxFile>(file.Id);
    }

    /// <summary>Renames and/or moves a file; a name taken in the target folder is a conflict.</summary>
    internal BoxFile UpdateFile(BoxFileRequest request)
    {
        var file = Item<BoxFile>(request.Id);
        var parentId = request.Parent?.Id ?? file.Parent.Id;
        var name = request.Name ?? file.Name;
        CheckFreeName<BoxFile>(parentId, name, file.Id);
        file.Name = name;
        file.Parent = new BoxFolder { Id = parentId, Type = "folder" };
        file.ModifiedAt = DateTime.UtcNow;
        file.ModifiedBy = new BoxUser { Id = UserId, Type = "user" };
        Save(file);
        return Item<BoxFile>(file.Id);
    }

    internal Stream Download(string fileId)
    {
        Item<BoxFile>(fileId);
        return File.OpenRead(PathOf("content", fileId, string.Empty));
    }

    internal bool Trash(string fileId)
    {
        var file = Item<BoxFile>(fileId);
        file.ItemStatus = Trashed;
        Save(file);
        return true;
    }

    internal bool TrashFolder(string folderId)
    {
        var folder = Item<BoxFolder>(folderId);
        if (folderId == RootId || Children(folderId).Count > 0)
        {
            throw BoxException.Of(HttpStatusCode.BadRequest, "folder_not_empty", $"Folder {folderId} is not empty");
        }

        folder.ItemStatus = Trashed;
        Save(folder);
        return true;
    }

    internal bool Purge(string fileId)
    {
        Item<BoxFile>(fileId, trashed: true);
        File.Delete(PathOf("content", fileId, string.Empty));
        File.Delete(PathOf("metadata", fileId));
        File.Delete(PathOf("items", fileId));
        return true;
    }

    internal List<Dictionary<string, object>> Metadata(string fileId)
    {
        Item<BoxFile>(fileId);
        return Read<List<Dictionary<string, object>>>(PathOf("metadata", fileId)) ?? new();
    }

    /// <summary>One instance per scope and template; the "enterprise" scope is stored as enterprise_{id}.</summary>
    internal Dictionary<string, object> AddMetadata(string fileId, Dictionary<string, object> values, string scope, string template)
    {
        var instances = Metadata(fileId);
        var fullScope = scope == "enterprise" ? "enterprise_" + EnterpriseId : scope;
        if (instances.Any(m => m.GetValueOrDefault("$scope") as string == fullScope && m.GetValueOrDefault("$template") as string == template))
        {
            throw BoxException.Of(HttpStatusCode.Conflict, "tuple_already_exists", $"Metadata {fullScope}/{template} already exists on file {fileId}");
        }

        // Neither the template nor its fields are checked, whereas Box rejects a template that
        // does not exist or fields it does not define.
        var instance = new Dictionary<string, object>(values ?? new())
        {
            ["$id"] = Guid.NewGuid().ToString(),
            ["$parent"] = "file_" + fileId,
            ["$scope"] = fullScope,
            ["$template"] = template,
            ["$version"] = 0L,
            ["$typeVersion"] = 0L
        };
        instances.Add(instance);
        File.WriteAllText(PathOf("metadata", fileId), JsonConvert.SerializeObject(instances, Json));
        return instance;
    }

    private IEnumerable<BoxItem> MyItems() =>
        AllItems().Where(i => i.OwnedBy?.Id == UserId && i.ItemStatus != Trashed);

    private IEnumerable<BoxItem> AllItems() =>
        Directory.GetFiles(Path.Combine(_dir, "items"), "*.json").Select(ReadItem).Where(i => i != null);

    private Dictionary<string, long> SpaceByOwner() =>
        AllItems().OfType<BoxFile>().Where(f => f.OwnedBy?.Id != null)
            .GroupBy(f => f.OwnedBy.Id).ToDictionary(g => g.Key, g => g.Sum(f => f.Size ?? 0));

    private void CheckFreeName<T>(string parentId, string name, string selfId) where T : BoxItem
    {
        var taken = Children(parentId).FirstOrDefault(i => i.Id != selfId && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        if (taken != null)
        {
            var message = $"Item with the same name already exists: {name}";
            throw new BoxConflictException<T>(message, new BoxError { Code = "item_name_in_use", Name = "item_name_in_use", Message = message },
                taken is T same ? new[] { same } : Array.Empty<T>());
        }
    }

    private T NewItem<T>(T item, string name, string parentId) where T : BoxItem
    {
        var now = DateTime.UtcNow;
        var me = new BoxUser { Id = UserId, Type = "user" };
        string id;
        do
        {
            id = Random.Shared.NextInt64(100_000_000_000, 1_000_000_000_000).ToString();
        } while (File.Exists(PathOf("items", id)));

        item.Id = id;
        item.Name = name;
        item.ItemStatus = "active";
        item.Parent = new BoxFolder { Id = parentId, Type = "folder" };
        item.OwnedBy = item.CreatedBy = item.ModifiedBy = me;
        item.CreatedAt = item.ModifiedAt = item.ContentCreatedAt = item.ContentModifiedAt = now;
        return item;
    }

    /// <summary>Fills in the users, the parent and the path from the root, as the API returns them.</summary>
    private T Complete<T>(T item) where T : BoxItem
    {
        item.OwnedBy = RawUser(item.OwnedBy?.Id) ?? item.OwnedBy;
        item.CreatedBy = RawUser(item.CreatedBy?.Id) ?? item.CreatedBy;
        item.ModifiedBy = RawUser(item.ModifiedBy?.Id) ?? item.ModifiedBy;
        if (item.Id == RootId)
        {
            item.PathCollection = new BoxCollection<BoxFolder>();
            return item;
        }

        var path = new List<BoxFolder>();
        for (var parentId = item.Parent?.Id; parentId != null && parentId != RootId;)
        {
            var parent = ReadItem(PathOf("items", parentId));
            if (parent == null)
            {
                break;
            }

            path.Insert(0, new BoxFolder { Id = parent.Id, Type = "folder", Name = parent.Name });
            parentId = parent.Parent?.Id;
        }

        path.Insert(0, new BoxFolder { Id = RootId, Type = "folder", Name = RootName });
        item.PathCollection = new BoxCollection<BoxFolder> { Entries = path, TotalCount = path.Count };
        item.Parent = path[^1];
        return item;
    }

    private BoxUser RawUser(string id) => id == null ? null : Read<BoxUser>(PathOf("users", id));

    private void Save(BoxItem item)
    {
        var stored = JObject.FromObject(item, JsonSerializer.Create(Json));
        stored.Remove("path_collection");
        foreach (var key in new[] { "parent", "owned_by", "created_by", "modified_by" })
        {
            if (stored[key] is JObject reference)
            {
                stored[key] = new JObject { ["type"] = reference["type"], ["id"] = reference["id"] };
            }
        }

        File.WriteAllText(PathOf("items", item.Id), stored.ToString());
    }

    private static BoxItem ReadItem(string path)
    {
        var item = Read<JObject>(path);
        return item == null ? null : (string)item["type"] == "folder" ? item.ToObject<BoxFolder>() : item.ToObject<BoxFile>();
    }

    private static T Read<T>(string path) where T : class
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Json);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            return null;
        }
    }

    private static bool StartsWith(string value, string term) =>
        value?.StartsWith(term, StringComparison.OrdinalIgnoreCase) == true;

    private string PathOf(string kind, string id, string extension = ".json")
    {
        if (string.IsNullOrEmpty(id) || id is "." or ".." || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || id.Contains('\\'))
        {
            throw NotFound(kind, id);
        }

        return Path.Combine(_dir, kind, id + extension);
    }

    private sealed class GroupRecord
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("member_ids")] public List<string> MemberIds { get; set; } = new();
    }
}
