/*
 * Azure blob rename request that adds nothing to the base rename fields.
 */
namespace jalridex.mdcs.@file.operations;

sealed class AzureBlobFileRenameInformation : FileRenameInformation
{
    
}
