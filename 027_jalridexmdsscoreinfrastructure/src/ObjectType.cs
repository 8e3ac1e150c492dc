namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Type of the underlying storage object.
/// </summary>
public enum ObjectType
{
    /// <summary>
    /// File is 0, so an unset type reads as File.
    /// </summary>
    File, FileVersion
}
