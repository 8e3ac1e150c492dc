/*
 * Turns each DeepCdrOriginalObjectHandlingType value into a display label. For example, Encrypt
 * gives "Encrypt Original Object".
 */
using System;

namespace jalridex.mdcs.models;

internal static class DeepCdrOriginalObjectHandlingTypeExtensions
{
    /// <summary>
    /// Any value outside Keep, Encrypt and Delete, such as an undefined cast integer, throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static String GetNiceName(this DeepCdrOriginalObjectHandlingType deepCdrOriginalObjectHandlingType) =>
        deepCdrOriginalObjectHandlingType switch
        {
            DeepCdrOriginalObjectHandlingType.Keep => "Keep Original Object",
            DeepCdrOriginalObjectHandlingType.Encrypt => "Encrypt Original Object",
            DeepCdrOriginalObjectHandlingType.Delete => "Delete Original Object",
            _ => throw new ArgumentOutOfRangeException(nameof(deepCdrOriginalObjectHandlingType))
        };
}
