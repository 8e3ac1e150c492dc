namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Outcome of an operation; InternalCode carries the operation's own status code.
/// </summary>
public class Result
{
    public bool IsSucceed { get; set; }
    public bool IsFailed => !IsSucceed;
    public string? Message { get; set; }
    public int InternalCode { get; set; }
}
