/*
 * Builds a structured log template and its argument list for an event bus message, which the
 * publisher uses when it logs sends and failures. The template always names the event id and type.
 * It adds objectId and scanId only when the serialized message contains those tokens.
 */
using jalridex.mdcs.common;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace jalridex.mdss.eventbus.common;
internal static class EventsExtensions
{
    internal static TemplateLog GetLogInfo<T>(this T message) where T : EventBusInternalMessage
    {
        var messageTemplate = new StringBuilder($"(eventId: {{eventId}}, eventType: {{eventType}}");
        var eventType = message.GetType();
        var parameters = new List<object>() { message.Id, eventType.Name };
        var serializedMessage = JsonParser<T>.Serialize(message);

        // When serialization gives null, only the id and type are logged, and the closing
        // parenthesis still ends the template.
        if (serializedMessage == null)
        {
            _ = messageTemplate.Append(')');

            return new TemplateLog(messageTemplate.ToString(), [.. parameters]);

        }

        // Example: a message with ObjectId but no ScanId gives (eventId: {eventId}, eventType:
        // {eventType}, objectId: {objectId}) with three parameters.
        var extractedObjectId = JsonParser<T>.FindToken("ObjectId", serializedMessage);
        if (extractedObjectId != null)
        {
            _ = messageTemplate.Append($", objectId: {{objectId}}");
            // A token that is not a plain value (such as a list of ids) is logged as its JSON.
            parameters.Add(extractedObjectId is System.Text.Json.Nodes.JsonValue ? extractedObjectId.GetValue<string>() : extractedObjectId.ToJsonString());
        }

        var extractedScanId = JsonParser<T>.FindToken("ScanId", serializedMessage);
        if (extractedScanId != null)
        {
            _ = messageTemplate.Append($", scanId: {{scanId}}");
            parameters.Add(extractedScanId is System.Text.Json.Nodes.JsonValue ? extractedScanId.GetValue<string>() : extractedScanId.ToJsonString());
        }

        _ = messageTemplate.Append(')');
        return new TemplateLog(messageTemplate.ToString(), [.. parameters]);
    }
}
