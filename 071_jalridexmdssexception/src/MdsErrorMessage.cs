namespace jalridex.mdss.exception;

/// <summary>
/// Turns an error code of ErrorRegistry into the message stored with it, prefixed by the code.
/// </summary>
public static class MdsErrorMessage
{
    private static readonly Dictionary<string, string> Messages = new()
    {
        [ErrorRegistry.JOB_DISPATCHER_ERRCD_3] = "The scheduled job expired while running.",
    };

    public static string Get(string code) =>
        Messages.TryGetValue(code, out var message) ? $"{code}: {message}" : code;
}
