using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

/// <summary>
///     A mapping of the file ids it contains for each storage
/// </summary>
public sealed class CdrFileMapping
{
    /// <summary>
    ///     Original ID
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    /// <summary>
    ///     Original file mapping
    /// </summary>
    public FileMapping OriginalFile { get; set; }

    /// <summary>
    ///     Sanitized file mapping
    /// </summary>
    public FileMapping SanitizedFile { get; set; }

    /// <summary>
    ///     Encrypted file mapping
    /// </summary>
    public FileMapping EncryptedFile { get; set; }

    /// <summary>
    ///     Decrypted file mapping
    /// </summary>
    public FileMapping DecryptedFile { get; set; }
}

/// <summary>
///     A particular file mapping
/// </summary>
public sealed class FileMapping
{
    /// <summary>
    ///     Storage ID
    /// </summary>
    [BsonRepresentation(BsonType.ObjectId)]
    public string StorageId { get; set; }

    /// <summary>
    ///     File path
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    ///     File etag
    /// </summary>
    public string Etag { get; set; }
}
