/*
 * Webhook notification kinds, serialized to JSON as their names rather than numbers.
 */
using System.Text.Json.Serialization;
namespace jalridex.mdss.discovery;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum WebhookNotificationType
{
    None = 0,
    ScanCompleted = 1,
    FileScanned = 2,
}
