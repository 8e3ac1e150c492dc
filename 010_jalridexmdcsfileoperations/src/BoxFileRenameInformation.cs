/*
 * Adds a user id to the base rename credentials, source and names.
 */
namespace jalridex.mdcs.@file.operations;

sealed class BoxFileRenameInformation : FileRenameInformation
{
    public string UserId { get; init; }
}
