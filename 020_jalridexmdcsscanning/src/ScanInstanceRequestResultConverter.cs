/*
 * Turns a scan instance's JSON reply into a ScanInstanceRequestResult. It reads only data_id,
 * rest_ip, err and the code and messages of an error object. Deserialize runs System.Text.Json
 * with options that register this converter and turns parse failures into null. A top-level err
 * string takes precedence over the error object's messages, and an error code is kept as text
 * whether it arrived as a number or a string.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Linq;

namespace jalridex.mdcs.scanning;

internal sealed class ScanInstanceRequestResultConverter : JsonConverter<ScanInstanceRequestResult>
{
    /// <summary>
    /// Registering the converter here routes Deserialize through Read; being static, the options
    /// are built once and reused.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { Converters = { new ScanInstanceRequestResultConverter() } };

    /// <summary>
    /// A body that is not such a JSON object (an HTML error page from a proxy, say) gives null.
    /// </summary>
    public static ScanInstanceRequestResult? Deserialize(string json)
    {
        try
        {
            return JsonSerializer.Deserialize<ScanInstanceRequestResult>(json, Options);
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Serialize is called without the options, so this converter is not invoked again for the same
    /// value.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, ScanInstanceRequestResult value, JsonSerializerOptions options) => JsonSerializer.Serialize(writer, value);

    public override ScanInstanceRequestResult Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The whole value is read into a JsonElement first, so properties can be looked up in any
        // order.
        var jsonElement = JsonElement.ParseValue(ref reader);

        var hasDataId = jsonElement.TryGetProperty("data_id", out var dataId);
        string? dataIdValue = null;
        if (hasDataId)
        {
            // A data_id that is neither a string nor null makes GetString throw
            // InvalidOperationException, which Deserialize turns into a null result; the same
            // holds for rest_ip and err.
            dataIdValue = dataId.GetString();
        }
        string? restIpValue = null;
        if (jsonElement.TryGetProperty("rest_ip", out var restIp))
        {
            restIpValue = restIp.GetString();
        }
        string? errValue = null;
        if (jsonElement.TryGetProperty("err", out var error))
        {
            errValue = error.GetString();
        }
        string? errorCode = null;
        var hasError = jsonElement.TryGetProperty("error", out var errorObject);
        string? errorMessage = null;
        if (hasError)
        {
            if (errorObject.TryGetProperty("code", out var codeObject))
            {
                // Example: a numeric code 400 gives "400", and a string code "E1" is kept as is.
                errorCode = codeObject.TryGetInt32(out var code) ? code.ToString() : codeObject.GetString();
            }
            // A missing "messages" property is treated as an empty message list.
            var hasMessages = errorObject.TryGetProperty("messages", out var messagesObject);
            var messageStrings = (hasMessages ? messagesObject.EnumerateArray().Select(x => x.GetString()) : Enumerable.Empty<string?>()).ToList()!;
            // Example: no messages gives an empty string, ["a"] gives "a", and ["a","b"] gives
            // "a,b".
            errorMessage = messageStrings.Count switch
            {
                0 => string.Empty,
                1 => messageStrings.First(),
                _ => string.Join(',', messageStrings)
            };
        }

        // Example: with err "x" and error messages ["y"], Error is "x" and Code stays null.
        // Without err, Error is "y".
        return new ScanInstanceRequestResult
        {
            DataId = dataIdValue,
            RestIp = restIpValue,
            Error = errValue ?? errorMessage,
            Code = errorCode
        };
    }
}
