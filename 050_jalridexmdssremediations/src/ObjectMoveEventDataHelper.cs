/*
 * Deserializes move/copy metadata whose DownloadObjectInformation field is abstract. A read-only
 * converter picks the concrete class from the JSON's Protocol number and, for SDK downloads, from
 * the source storage's protocol.
 */
using jalridex.mdcs.common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdss.remediations
{
    /// <summary>
    /// Reads the move metadata with its download information as the concrete type its protocol (and, for SDK
    /// downloads, the source storage's protocol) names, since the JSON carries no type name.
    /// </summary>
    public static class ObjectMoveEventDataHelper
    {
        /// <summary>
        /// A JSON literal null deserializes to null, which is turned into
        /// FailedToCreateMessagesException.
        /// </summary>
        public static FileMoveCopyMetadata ExtractObjectMoveEventData(string metadata, ProtocolType sourceProtocolType) =>
            JsonConvert.DeserializeObject<FileMoveCopyMetadata>(metadata, new DownloadObjectInformationConverter(sourceProtocolType))
            ?? throw new FailedToCreateMessagesException();

        private sealed class DownloadObjectInformationConverter(ProtocolType sourceProtocolType) : JsonConverter<DownloadObjectInformation>
        {
            /// <summary>
            /// With CanWrite false, Json.NET uses its default serialization when writing, so
            /// WriteJson is never reached.
            /// </summary>
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, DownloadObjectInformation value, JsonSerializer serializer) =>
                throw new NotSupportedException();

            public override DownloadObjectInformation ReadJson(JsonReader reader, Type objectType, DownloadObjectInformation existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                // A null field stays null instead of failing to load as an object.
                if (reader.TokenType == JsonToken.Null) return null;

                var item = JObject.Load(reader);
                // The Protocol property name is matched ignoring case. A missing property reads as
                // 0, and any number without its own case falls back to the REST type. SDK
                // downloads resolve to the Oracle or FTP class by source protocol, and to the
                // Amazon class for any other.
                var type = (DownloadProtocol)(item.GetValue("Protocol", StringComparison.OrdinalIgnoreCase)?.Value<int>() ?? 0) switch
                {
                    DownloadProtocol.Grpc => typeof(GrpcDownloadObjectInformation),
                    DownloadProtocol.DockerImage => typeof(DockerImageDownloadObjectInformation),
                    DownloadProtocol.RestNoSize => typeof(RestNoSizeDownloadObjectInformation),
                    DownloadProtocol.RestNetworkCredentials => typeof(RestNetworkCredentialsDownloadObjectInformation),
                    DownloadProtocol.Sdk => sourceProtocolType switch
                    {
                        ProtocolType.OracleSdk => typeof(OracleSdkDownloadObjectInformation),
                        ProtocolType.Ftp => typeof(FtpDownloadObjectInformation),
                        _ => typeof(AmazonSdkDownloadObjectInformation)
                    },
                    _ => typeof(RestDownloadObjectInformation)
                };

                // The object is re-serialized and parsed with plain settings, without this
                // converter, so the concrete type is not routed back here and there is no
                // recursion.
                return (DownloadObjectInformation)JsonConvert.DeserializeObject(item.ToString(), type);
            }
        }
    }
}
