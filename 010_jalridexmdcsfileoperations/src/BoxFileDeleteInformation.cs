/*
 * Adds a user id to the base delete credentials and source.
 */
namespace jalridex.mdcs.@file.operations;

sealed class BoxFileDeleteInformation : FileDeleteInformation
{
    public string UserId { get; init; }
}
