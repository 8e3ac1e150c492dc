/*
 * Turns each of the three original-file handling choices for Deep CDR into a readable label. Any
 * other value, such as an undefined number cast to the enum, throws ArgumentOutOfRangeException
 * instead of returning text.
 */
using System;

namespace jalridex.mdcs.models
{
    internal static class DeepCdrOriginalFileHandlingTypeExtensions
    {
        public static string GetNiceName(this DeepCdrOriginalFileHandlingType deepCdrOriginalFileHandlingType)
        {
            return deepCdrOriginalFileHandlingType switch
            {
                DeepCdrOriginalFileHandlingType.Keep => "Keep Original File",
                DeepCdrOriginalFileHandlingType.Encrypt => "Encrypt Original File",
                DeepCdrOriginalFileHandlingType.Delete => "Delete Original File",
                _ => throw new ArgumentOutOfRangeException(nameof(deepCdrOriginalFileHandlingType))
            };
        }
    }
}
