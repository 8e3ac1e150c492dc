/*
 * Holds webhook notification settings: optional scan-completed and file-scanned entries, the
 * destination, headers and request type.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class WebhookNotificationsConfigDto
{
    public ScanCompletedNotificationsConfigDto? ScanCompletedNotificationsConfig { get; init; }
    public FileScannedNotificationConfigDto? FileScannedNotificationConfig { get; init; }
    public string? DestinationAddress { get; init; }
    /// <summary>
    /// The first pattern allows one or more letters, digits or !#$%&amp;'*+-.^_`|~ characters; the
    /// second allows any run, even an empty one, of characters in 0x20–0x7E or 0x80–0xFF.
    /// </summary>
    [DictionaryRegularExpression("^[!#$%&'*+\\-.^_`|~0-9a-zA-Z]+$", "^[\\x20-\\x7E\\x80-\\xFF]*$", ErrorMessage = "Invalid header format.")]
    public IDictionary<string, string>? Headers { get; init; }
    public RequestType? RequestType { get; init; }
}
