/*
 * String extension that parses JSON into a reference type through JsonParser, logging an error and
 * returning null when parsing yields null.
 */
namespace jalridex.mdss.discovery;

using jalridex.mdcs.common;
using Serilog;

public static class DeserializerDataHelper
{
    public static T? DeserializeMessage<T>(this string serializedData) where T : class
    {
        var result = JsonParser<T>.Deserialize(serializedData);
        if (result is not null)
        {
            return result;
        }

        Log.Error("The provided {InstanceType} is not valid.", nameof(T));
        return null;
    }
}
