namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A group of storages; Storages is filled only by the queries that read them.
/// </summary>
[Serializable]
public sealed class GroupDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public IEnumerable<NewStorage>? Storages { get; set; }
}
