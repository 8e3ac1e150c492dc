using jalridex.mdcs.common;

namespace jalridex.mdss.storages;

/// <summary>
/// Helpers for converting request payloads between types.
/// </summary>
public static class RequestHelper
{
    // Example:
    // var result = RequestHelper.GetObjectFromJson<MyTargetDto, MySourceDto>(serializedSourceString);
    public static T GetObjectFromJson<T, T1>(string json)
    {
        // Step 1: Deserialize the JSON to type T1
        var tempObject = JsonParser<T1>.Deserialize(json);

        // Converts one type into another by round-tripping through JSON, so only members whose
        // JSON names match carry over.
        if (tempObject == null)
        {
            // For a reference T this is null, so callers must check for it.
            return default; // Return default if deserialization fails
        }

        // Step 2: Serialize the temporary object to a JSON string
        var serializedString = JsonParser<T1>.Serialize(tempObject);

        // Step 3: Deserialize the serialized string to the target type T
        return serializedString != null ? JsonParser<T>.Deserialize(serializedString) : default;
    }
}
