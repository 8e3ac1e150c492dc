namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Message template of an audit entry; the placeholders in Template are filled, in order, from
/// Tokens.
/// </summary>
[Serializable]
public sealed class LogTemplate
{
    public string Template { get; set; } = string.Empty;
    public object[] Tokens { get; set; } = [];
}
