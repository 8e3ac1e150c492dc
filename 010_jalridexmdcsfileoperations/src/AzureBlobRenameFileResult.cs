/*
 * Azure blob rename result with no members beyond the base etag, path and time.
 */
namespace jalridex.mdcs.@file.operations;

sealed class AzureBlobRenameFileResult : RenameFileResult
{
    
}
