/*
 * Sealed exception whose primary constructor passes its message straight to the Exception base.
 */
namespace jalridex.mdcs.job.dispatcher;
public sealed class FailedToRetrieveInformationException(string message) : Exception(message)
{
}
