using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the data structure for a tag.
/// </summary>
[Serializable]
public sealed class TagData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TagData"/> class.
    /// </summary>
    /// <param name="key">The key of the tag.</param>
    /// <param name="value">The value of the tag.</param>
    public TagData(string key, string value)
    {
        Key = key ?? throw new ArgumentNullException(nameof(key));
        Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <summary>
    /// Gets the key of the tag.
    /// </summary>
    public string Key { get; }

    /// <summary>
    /// Gets the value of the tag.
    /// </summary>
    public string Value { get; }
}
