/*
 * Exception for failed object reprocessing; only this assembly can construct it.
 */
namespace jalridex.mdss.discovery.service;

public sealed class ReprocessObjectFailedException : Exception
{
    internal ReprocessObjectFailedException(string message):base(message) {}
}
