/*
 * Exception for a path that overlaps a protected system directory. The message defaults to
 * ErrorMessage when none is given.
 */
using System;

namespace jalridex.mdcs.common.Classes.Exceptions;

public class ProtectedPathException(string message = ProtectedPathException.ErrorMessage) : Exception(message)
{
    public const string ErrorMessage = "Access is restricted as the mount overlaps with a protected system directory";
}
