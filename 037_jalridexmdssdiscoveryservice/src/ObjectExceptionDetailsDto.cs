namespace jalridex.mdss.discovery.service;

/// <summary>
/// Stored as JSON in a file's ExceptionDetails when its processing failed.
/// </summary>
internal sealed class ObjectExceptionDetailsDto
{
    public string ExceptionMessage { get; set; }
    public string? StackTrace { get; set; }
}

/// <summary>
/// Values of a file's upload and scan progress (percent).
/// </summary>
internal enum ProgressOperationStates : short
{
    NotStarted = 0,
    Completed = 100
}
