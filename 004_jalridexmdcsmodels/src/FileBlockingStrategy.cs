namespace jalridex.mdcs.models;

/// <summary>
/// Whether file blocking follows a strict strategy or a configurable one.
/// </summary>
public enum FileBlockingStrategy
{
    Strict, Configurable
}
