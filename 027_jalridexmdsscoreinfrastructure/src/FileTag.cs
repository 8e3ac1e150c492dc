/*
 * Models a configurable file tag: a key with default and custom names, a list of allowed values,
 * an enabled flag and a tag type. FileTagValue equality and hashing both go through one shared
 * static comparer, so two values are equal exactly when that comparer says so.
 */
namespace jalridex.mdss.core.infrastructure
{
    public sealed class FileTag
    {
        public FileTagType FileTagType { get; set; }

        public FileTagKey FileTagKey { get; set; } = new();

        public IEnumerable<FileTagValue> CustomValues { get; set; } = Array.Empty<FileTagValue>();

        public bool IsEnabled { get; set; } = true;
    }

    public sealed class FileTagKey
    {
        public string? DefaultName { get; set; }

        public string? CustomName { get; set; }
    }

    public sealed class FileTagValue : IEquatable<FileTagValue>
    {
        private static readonly FileTagValueEqualityComparer EqualityComparer = new ();

        public string? DefaultName { get; set; }

        public string? CustomName { get; set; }

        public override bool Equals(object? obj)
        {
            // Returns false for null or for any object that is not a FileTagValue.
            return obj is FileTagValue fileTagValue && Equals(fileTagValue);
        }

        public bool Equals(FileTagValue? other)
        {
            return EqualityComparer.Equals(this, other);
        }

        public override int GetHashCode()
        {
            return EqualityComparer.GetHashCode(this);
        }
    }
}
