/*
 * Internal signal that a required $-prefixed metadata value, $scope or $template, is absent.
 */
namespace jalridex.mdcs.box;

internal sealed class MissingBoxMetadataValueException : Exception
{
    internal MissingBoxMetadataValueException(string message) : base(message)
    {
    }
}
