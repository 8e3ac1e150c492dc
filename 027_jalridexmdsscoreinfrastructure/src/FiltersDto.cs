namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Size and date limits of the objects a workflow processes; the defaults let everything through.
/// </summary>
[Serializable]
public sealed class FiltersDto
{
    /// <summary>
    /// 100 TiB.
    /// </summary>
    private const long DefaultMaxSize = 109951162777600;
    public string? Id { get; set; }
    public long MinimumSize { get; set; }
    public long MaximumSize { get; set; } = DefaultMaxSize;
    public DateTime MinimumDateTime { get; set; } = DateTime.MinValue;
    public DateTime MaximumDateTime { get; set; } = DateTime.MaxValue;
}
