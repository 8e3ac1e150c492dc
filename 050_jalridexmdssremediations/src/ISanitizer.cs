namespace jalridex.mdss.remediations;

/// <summary>
/// Fetches the engine's sanitized copy of an object and uploads it to the target storage.
/// </summary>
public interface ISanitizer
{
    Task<SanitizationResult> Sanitize(SanitizerData sanitizerData, CancellationToken cancellationToken = default);
}
