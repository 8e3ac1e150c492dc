/*
 * Holds RabbitMQ notification settings: an optional file-scanned notification, the broker URL and
 * custom headers, all init-only.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class RabbitMqNotificationsConfigDto
{
    public FileScannedNotificationConfigDto? FileScannedNotificationConfig { get; init; }
    public string? RabbitMqUrl { get; init; }
    [DictionaryRegularExpression("^[!#$%&'*+\\-.^_`|~0-9a-zA-Z]+$", "^[\\x20-\\x7E\\x80-\\xFF]*$", ErrorMessage = "Invalid header format.")]
    public IDictionary<string, string>? Headers { get; init; }
}
