namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Outcome of one e-mail notification; a failed address is listed in both lists.
/// </summary>
public sealed class SendNotificationResult
{
    public string? ScanName { get; init; }
    public string? FileName { get; init; }
    public IEnumerable<string> AllRecipients { get; init; } = [];
    public IEnumerable<string> FailedToSendEmailAddresses { get; init; } = [];
}

/// <summary>
/// Outcome of one webhook (or RabbitMQ) notification about a scan or a scanned file.
/// </summary>
public sealed class SendWebhookNotificationResult
{
    public bool IsSuccessful { get; init; }
    public string? ScanName { get; init; }
    public string? FileName { get; init; }
}
