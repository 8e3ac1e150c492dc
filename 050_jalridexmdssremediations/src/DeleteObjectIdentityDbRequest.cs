namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a request to delete an object identity from the database.
/// </summary>
public sealed class DeleteObjectIdentityDbRequest
{
    /// <summary>
    /// Gets or sets the ID of the object identity to be deleted.
    /// </summary>
    public string ObjectIdentityId { get; set; } 
}
