/*
 * Turns JSON metadata strings into typed message objects through JsonParser, and throws
 * FailedToCreateMessagesException whenever a result comes back null.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations
{
    public static class DeserializerDataHelper
    {
        public static (T1, T2) DeserializeMessages<T1, T2>(string objectMetadata, string scanMetadata) where T1 : class where T2 : class
        {
            T1? o = JsonParser<T1>.Deserialize(objectMetadata);
            T2? s = JsonParser<T2>.Deserialize(scanMetadata);

            // If either result is null, the whole pair is rejected, so callers never get a
            // half-filled tuple.
            return o is not null && s is not null ? (o, s) : throw new FailedToCreateMessagesException();
        }

        public static T DeserializeMessage<T>(string metadata) where T : class
        {
            T? o = JsonParser<T>.Deserialize(metadata);

            return o ?? throw new FailedToCreateMessagesException();
        }
    }
}
