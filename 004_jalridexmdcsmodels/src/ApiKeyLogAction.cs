/*
 * Names the three kinds of API key change a log entry records: add, update and delete.
 */
namespace jalridex.mdcs.models;

public enum ApiKeyLogAction
{
    Add,
    Update,
    Delete
}
