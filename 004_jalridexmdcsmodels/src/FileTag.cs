/*
 * A file tag whose type is init-only; the key starts as a new instance, the values as an empty
 * list, and IsEnabled as true.
 */
using System.Collections.Generic;

namespace jalridex.mdcs.models
{
    public sealed class FileTag
    {
        public FileTagType FileTagType { get; init; }

        public FileTagKey FileTagKey { get; set; } = new();

        public IEnumerable<FileTagValue> CustomValues { get; set; } = new List<FileTagValue>();

        public bool IsEnabled { get; set; } = true;
    }
}
