/*
 * Data contracts describing how to fetch an object: a base record with protocol, length and
 * optional raw JSON configuration, and subclasses for REST, gRPC, FTP, two SDK-based sources and
 * Docker images. The base carries System.Text.Json polymorphism attributes, so serialized
 * instances include a type discriminator and deserializing through the base type restores the
 * right subclass. Separate configuration classes hold integer protocol and vendor codes, and a
 * metadata class pairs a path with a size.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;

namespace jalridex.mdcs.common;

[Serializable]
public sealed class AmazonSdkDownloadObjectInformation : DownloadObjectInformation
{
    public required string Key { get; init; }

    public required string Source { get; init; }

    public required string Credentials { get; init; }
}

[Serializable]
public sealed class DockerImageDownloadObjectInformation : DownloadObjectInformation
{

    public DockerImageDownloadObjectInformation()
    {
        // Protocol is set here, but since this constructor lacks SetsRequiredMembers, object
        // initialisers must still assign the required Protocol and Length.
        Protocol = DownloadProtocol.DockerImage;
    }

    /// <summary>
    /// Not required; a default-built instance leaves these null.
    /// </summary>
    public IEnumerable<Blob> Layers { get; init; }
    
    public Blob Config { get; init; }
    public string? ManifestDigest { get; init; }
    
    public string? ImageName { get; init; }
    public string? ImageTag { get; init; }
    public string? AccessToken { get; init; }
}

[Serializable]
public sealed class Blob
{
    public required string Url { get; init; }
    public required string Digest { get; init; }

}


[Serializable]
public sealed class SdkDownloadObjectConfiguration
{
    public required int Protocol { get; init; }
    public required int VendorType { get; set; }
    
}

[Serializable]
public sealed class DockerImageDownloadObjectConfiguration
{
    public required int Protocol { get; init; }
}

/// <summary>
/// Each registered subclass serializes with a "$type" discriminator equal to its class name, so
/// renaming a class changes the JSON it reads and writes.
/// </summary>
[Serializable]
[JsonDerivedType(typeof(RestDownloadObjectInformation), typeDiscriminator: nameof(RestDownloadObjectInformation))]
[JsonDerivedType(typeof(AmazonSdkDownloadObjectInformation), typeDiscriminator: nameof(AmazonSdkDownloadObjectInformation))]
[JsonDerivedType(typeof(GrpcDownloadObjectInformation), typeDiscriminator: nameof(GrpcDownloadObjectInformation))]
[JsonDerivedType(typeof(DockerImageDownloadObjectInformation), typeDiscriminator: nameof(DockerImageDownloadObjectInformation))]
[JsonDerivedType(typeof(RestNoSizeDownloadObjectInformation), typeDiscriminator: nameof(RestNoSizeDownloadObjectInformation))]
[JsonDerivedType(typeof(RestNetworkCredentialsDownloadObjectInformation), typeDiscriminator: nameof(RestNetworkCredentialsDownloadObjectInformation))]
[JsonDerivedType(typeof(FtpDownloadObjectInformation), typeDiscriminator: nameof(FtpDownloadObjectInformation))]
[JsonDerivedType(typeof(OracleSdkDownloadObjectInformation), nameof(OracleSdkDownloadObjectInformation))]
public class DownloadObjectInformation
{
    public required DownloadProtocol Protocol { get; init; }
    public required long Length { get; init; }
    
    /// <summary>
    /// Unparsed JSON; null when absent.
    /// </summary>
    public JsonElement? DownloadObjectConfiguration { get; init; }
}

[Serializable]
public sealed class FtpDownloadObjectInformation : DownloadObjectInformation
{
    public required string FilePath { get; init; }
    public required string Source { get; init; }
    public required string Credentials { get; init; }
}

[Serializable]
public sealed class GrpcDownloadObjectInformation : DownloadObjectInformation
{
    /// <summary>
    /// Parameterless constructor for serialization and initialisers; every required member must
    /// then be set explicitly.
    /// </summary>
    public GrpcDownloadObjectInformation() { }

    /// <summary>
    /// SetsRequiredMembers lets this constructor satisfy Protocol, Length and the three required
    /// strings, so callers need no initialiser; length defaults to 0.
    /// </summary>
    [SetsRequiredMembers]
    public GrpcDownloadObjectInformation(string objectPath, string credentialsMessage, string sourceMessage, long length = 0)
    {
        Protocol = DownloadProtocol.Grpc;
        Length = length;
        ObjectPath = objectPath;
        CredentialsMessage = credentialsMessage;
        SourceMessage = sourceMessage;
    }

    public required string ObjectPath { get; init; }
    public required string CredentialsMessage { get; init; }
    public required string SourceMessage { get; init; }
}

/// <summary>
/// Plain pair of path and size, outside the polymorphic hierarchy.
/// </summary>
public class ObjectDownloadMetadata
{
    public required string ObjectPath { get; init; }
    public required long ObjectSize { get; init; }
}

[Serializable]
public sealed class OracleSdkDownloadObjectInformation : DownloadObjectInformation
{
    public required string ObjectName { get; init; }
    public required string Source { get; init; }
    public required string Credentials { get; init; }
}

[Serializable]
public sealed class RestDownloadObjectInformation : DownloadObjectInformation
{
    public RestDownloadObjectInformation() { }

    /// <summary>
    /// Sets Protocol to Rest and starts with an empty, mutable header dictionary; the parameterless
    /// constructor leaves both endpoint and headers unset.
    /// </summary>
    [SetsRequiredMembers]
    public RestDownloadObjectInformation(Uri downloadEndpoint, long length = 0)
    {
        Protocol = DownloadProtocol.Rest;
        Length = length;
        DownloadEndpoint = downloadEndpoint;
        Headers = new Dictionary<string, string>();
    }

    public Uri DownloadEndpoint { get; init; }
    public IDictionary<string, string> Headers { get; init; }
}

public sealed class RestNetworkCredentialsDownloadObjectInformation : DownloadObjectInformation
{
    /// <summary>
    /// Unlike the plain REST variant, endpoint and headers are both required here.
    /// </summary>
    public required Uri DownloadEndpoint { get; init; }
    public required IDictionary<string, string> Headers { get; init; }
}

[Serializable]
public sealed class RestNoSizeDownloadObjectInformation : DownloadObjectInformation
{
    /// <summary>
    /// Sets the protocol, yet callers must still assign Protocol, Length, FileName and
    /// DownloadEndpoint in the initialiser because they are required.
    /// </summary>
    public RestNoSizeDownloadObjectInformation()
    {
        Protocol = DownloadProtocol.RestNoSize;
    }

    public required string FileName { get; init; }
    public required Uri DownloadEndpoint { get; init; }
    public IDictionary<string, string> Headers { get; init; }
}
