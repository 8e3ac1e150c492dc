namespace jalridex.mdss.singlesignon;

/// <summary>The user a request was authenticated as (JWT or API key), as the identity service answers it.</summary>
[Serializable]
public sealed class AuthenticatedUserDto
{
    public string? UserId { get; set; }
    public string? Email { get; set; }
    public string? Role { get; set; }
}

/// <summary>One claim of an authenticated request, in a serializable form.</summary>
[Serializable]
public sealed class ClaimDto
{
    public required string Type { get; set; }
    public required string Value { get; set; }
}
