namespace jalridex.mdcs.models;

/// <summary>
/// Priority of a checklist item: critical, major or minor.
/// </summary>
public enum SecurityChecklistPriority
{
    Critical,
    Major,
    Minor
}
