/*
 * OneDrive delete request with nothing beyond the base credentials and source.
 */
namespace jalridex.mdcs.@file.operations;

sealed class OneDriveFileDeleteInformation : FileDeleteInformation
{
    
}
