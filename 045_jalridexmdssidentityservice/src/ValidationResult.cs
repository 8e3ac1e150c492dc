namespace jalridex.mdss.identity.service;

/// <summary>Outcome of a parameters validator: each error is a UI localization key and its message.</summary>
internal sealed class ValidationResult
{
    public Dictionary<string, string> Errors { get; } = new();

    public bool IsValid => Errors.Count == 0;
}
