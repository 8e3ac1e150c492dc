using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

/// <summary>
///     Model for the API authentication cookie
/// </summary>
public sealed class AuthToken
{
    /// <summary>
    ///     The object ID
    /// </summary>
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfDefault]
    public string Id { get; set; }

    /// <summary>
    ///     The user id
    /// </summary>
    public string UserId { get; set; }

    /// <summary>
    ///     Type of token: cookie or CSRF
    /// </summary>
    public AuthTokenType TokenType { get; set; }

    /// <summary>
    ///     Token string
    /// </summary>
    public string TokenString { get; set; }

    /// <summary>
    ///     Expiry date
    /// </summary>
    public DateTime Expires { get; set; }
}
