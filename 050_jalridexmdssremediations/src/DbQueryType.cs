namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the different types of database queries.
/// </summary>
public enum DbQueryType
{
    /// <summary>
    /// Represents the type of database query to retrieve an object identity record by its identifier.
    /// </summary>
    GetById,
}
