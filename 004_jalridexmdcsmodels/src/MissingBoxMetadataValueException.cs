/*
 * Thrown with a message when an expected metadata value is missing.
 */
namespace jalridex.mdcs.models;

public sealed class MissingBoxMetadataValueException : Exception
{
    public MissingBoxMetadataValueException(string message) : base(message)
    {
    }
}
