// Stands in for the Box SDK (Box.V2): the API objects, with the Box JSON field names.
using Newtonsoft.Json;

namespace Box.V2.Models;

public enum BoxType { file, folder, web_link, user, group }

public class BoxEntity
{
    [JsonProperty("id")] public string Id { get; set; }
    [JsonProperty("type")] public string Type { get; set; }
}

public class BoxItem : BoxEntity
{
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("size")] public long? Size { get; set; }
    [JsonProperty("created_at")] public DateTime? CreatedAt { get; set; }
    [JsonProperty("modified_at")] public DateTime? ModifiedAt { get; set; }
    [JsonProperty("content_created_at")] public DateTime? ContentCreatedAt { get; set; }
    [JsonProperty("content_modified_at")] public DateTime? ContentModifiedAt { get; set; }
    [JsonProperty("item_status")] public string ItemStatus { get; set; }
    [JsonProperty("parent")] public BoxFolder Parent { get; set; }
    [JsonProperty("path_collection")] public BoxCollection<BoxFolder> PathCollection { get; set; }
    [JsonProperty("owned_by")] public BoxUser OwnedBy { get; set; }
    [JsonProperty("created_by")] public BoxUser CreatedBy { get; set; }
    [JsonProperty("modified_by")] public BoxUser ModifiedBy { get; set; }
}

public class BoxFile : BoxItem
{
    [JsonProperty("sha1")] public string Sha1 { get; set; }
    [JsonProperty("is_externally_owned")] public bool? IsExternallyOwned { get; set; }
}

/// <summary>
/// BoxFolder adds nothing here; the SDK's class also carries fields such as item_collection and
/// folder_upload_email.
/// </summary>
public class BoxFolder : BoxItem
{
}

public class BoxWebLink : BoxItem
{
    [JsonProperty("url")] public Uri Url { get; set; }
}

public class BoxUser : BoxEntity
{
    [JsonProperty("name")] public string Name { get; set; }
    [JsonProperty("login")] public string Login { get; set; }
    [JsonProperty("status")] public string Status { get; set; }
    [JsonProperty("space_used")] public long? SpaceUsed { get; set; }
}

public class BoxGroup : BoxEntity
{
    [JsonProperty("name")] public string Name { get; set; }
}

public class BoxGroupMembership : BoxEntity
{
    [JsonProperty("user")] public BoxUser User { get; set; }
    [JsonProperty("group")] public BoxGroup Group { get; set; }
}

public class BoxCollection<T> where T : class
{
    [JsonProperty("entries")] public List<T> Entries { get; set; } = new();
    [JsonProperty("total_count")] public int TotalCount { get; set; }
    [JsonProperty("offset")] public int Offset { get; set; }
    [JsonProperty("limit")] public int Limit { get; set; }
}

public class BoxCollectionMarkerBased<T> where T : class
{
    [JsonProperty("entries")] public List<T> Entries { get; set; } = new();
    [JsonProperty("next_marker")] public string NextMarker { get; set; }
}

public class BoxMetadataTemplateCollection<T> where T : class
{
    [JsonProperty("entries")] public List<T> Entries { get; set; } = new();
}

public class BoxRequestEntity
{
    public string Id { get; set; }
    public BoxType? Type { get; set; }
}

public class BoxItemRequest
{
    public string Id { get; set; }
    public string Name { get; set; }
    public BoxRequestEntity Parent { get; set; }
}

public class BoxFileRequest : BoxItemRequest
{
}

public class BoxFolderRequest : BoxItemRequest
{
}
