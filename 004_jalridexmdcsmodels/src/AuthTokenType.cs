namespace jalridex.mdcs.models;

/// <summary>
/// Kinds of authentication token; SessionToken is the only kind defined.
/// </summary>
public enum AuthTokenType
{
    SessionToken
}
