/*
 * Plain serializable holder of an owner's identity strings, all optional and mutable.
 */
namespace jalridex.mdcs.statistics;

[Serializable]
internal sealed class ObjectOwner
{
    public string? UserId { get; set; }
    public string? FullName { get; set; }
    public string? UserName { get; set; }
    public string? EmailAddress { get; set; }
}
