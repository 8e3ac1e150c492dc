namespace jalridex.mdss.exception;

/// <summary>
/// Error codes a service stores or returns; MdsErrorMessage gives the text of each.
/// </summary>
public static class ErrorRegistry
{
    public const string JOB_DISPATCHER_ERRCD_3 = nameof(JOB_DISPATCHER_ERRCD_3);
}
