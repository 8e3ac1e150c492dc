/*
 * Lists the two ways of handling new files: polling or event based.
 */
namespace jalridex.mdcs.api.gateway
{
    public enum NewFilesHandlingTypeDto
    {
        Polling,
        EventBased
    }
}
