/*
 * How new files are found: by polling, or from events.
 */
namespace jalridex.mdcs.models;

public enum NewFilesHandlingType
{
    Polling, EventBased
}
