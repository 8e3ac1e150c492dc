/*
 * Classifies Box SDK errors by comparing the error name ordinally and case-sensitively. An
 * exception with no Error object answers false to both checks.
 */
namespace jalridex.mdcs.box
{
    internal static class BoxExceptionExtensions
    {
        public static bool IsAccessDeniedException(this Box.V2.Exceptions.BoxException boxException)
        {
            return string.Equals(boxException.Error?.Name, "access_denied");
        }

        public static bool IsPasswordResetRequiredException(this Box.V2.Exceptions.BoxException boxException)
        {
            return string.Equals(boxException.Error?.Name, "password_reset_required");
        }
    }
}
