/*
 * Declares one call that returns a stream for the object described by the given sanitizer data.
 */
namespace jalridex.mdss.remediations;

public interface ISanitizedObjectRetriever
{
    Task<Stream> GetSanitizedCdrObject(SanitizerData sanitizerData, CancellationToken cancellationToken = default);
}
