/*
 * OneDrive rename request adding nothing to the base rename fields.
 */
namespace jalridex.mdcs.@file.operations;

sealed class OneDriveFileRenameInformation : FileRenameInformation
{
    
}
