namespace jalridex.mdss.caching;

/// <summary>
/// None is the zero value, so an unset field of this type means no expiration.
/// </summary>
public enum ExpirationType
{
    None = 0,
    Absolute = 1,
    /// <summary>
    /// Set like Absolute on write; the Get...SlideExpiration reads re-apply the span.
    /// </summary>
    Sliding = 2,
    Slide = Sliding,
    NoExpiration = None,
    NoExpiry = None,
    AbsoluteExpiration = Absolute,
    AbsoluteTimer = Absolute,
    Relative = Absolute,
    Time = Absolute,
    LastSet = Absolute,
    PerItem = Absolute
}
