namespace jalridex.mdcs.models;

/// <summary>
/// Kinds of change applied to a core pool: add, delete or update.
/// </summary>
public enum CorePoolUpdateType
{
    Add,
    Delete,
    Update
}
