/*
 * Box rename result adding no members to the base etag, path and time.
 */
namespace jalridex.mdcs.@file.operations;

sealed class BoxRenameFileResult : RenameFileResult
{
}
