/*
 * Treats two FileTagValue objects as equal when both DefaultName and CustomName match ordinally;
 * the same reference or two nulls count as equal.
 */
namespace jalridex.mdss.core.infrastructure;

internal sealed class FileTagValueEqualityComparer : IEqualityComparer<FileTagValue>
{
    public bool Equals(FileTagValue? value1, FileTagValue? value2)
    {
        return ReferenceEquals(value1, value2)
            || !(value1 is null || value2 is null)
            && string.Equals(value1.DefaultName, value2.DefaultName)
            && string.Equals(value1.CustomName, value2.CustomName);
    }

    /// <summary>
    /// Because the names are concatenated, ("ab","c") and ("a","bc") share a hash code, but Equals
    /// still tells them apart.
    /// </summary>
    public int GetHashCode(FileTagValue obj) => (obj.DefaultName + obj.CustomName).GetHashCode();
}
