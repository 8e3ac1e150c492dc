namespace jalridex.mdss.caching;

/// <summary>
/// None is the zero value, so an unset field of this type means no expiration.
/// </summary>
public enum ExpirationType
{
    None = 0,
    Absolute = 1
}
