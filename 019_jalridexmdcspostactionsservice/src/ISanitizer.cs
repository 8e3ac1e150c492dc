/*
 * Takes the post-action data along with a CDR result file's name and its content stream.
 */
namespace jalridex.mdcs.post.actions.service;

internal interface ISanitizer
{
    Task SanitizeFile(PostActionData postActionData, string cdrFileName, Stream cdrFileContent, CancellationToken cancellationToken = default);
}
