/*
 * Compares FileTagValue items by their DefaultName and CustomName pair, so sets and dictionaries
 * using this comparer treat tags with the same two names as one entry.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.models
{
    internal sealed class FileTagValueEqualityComparer : IEqualityComparer<FileTagValue>
    {
        public bool Equals(FileTagValue value1, FileTagValue value2)
        {
            // Two nulls count as equal, and a null never equals a non-null value.
            if (value1 == null && value2 == null)
            {
                return true;
            }
            else if (value1 == null && value2 != null)
            {
                return false;
            }
            else if (value1 != null && value2 == null)
            {
                return false;
            }
            else
            {
                // string.Equals compares ordinally and is case-sensitive, so "Tag" and "tag"
                // differ.
                return string.Equals(value1.DefaultName, value2.DefaultName) && string.Equals(value1.CustomName, value2.CustomName);
            }
        }
        public int GetHashCode(FileTagValue obj)
        {
            // Equal pairs always concatenate to the same string, so they always get equal hashes.
            return (obj.DefaultName + obj.CustomName).GetHashCode();
        }
    }
}
