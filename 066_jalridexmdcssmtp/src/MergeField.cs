namespace jalridex.mdcs.smtp;

/// <summary>A <c>{{Name}}</c> placeholder of a template and its value; for an image field, Value is the image file path.</summary>
public sealed record MergeField(string Name, string Value);
