/*
 * S3 rename result adding nothing to the base etag, path and time.
 */
namespace jalridex.mdcs.@file.operations;

sealed class S3RenameFileResult : RenameFileResult
{
    
}
