/*
 * Outcome codes with no explicit values, so they count up from Success = 0. For example,
 * FailedDbRecordNotFound is 12. Inserting a member would renumber every member after it.
 */
namespace jalridex.mdcs.eventbus
{
    public enum Result
    {
        Success,
        FailedFileNotFound,
        FailedScanNotFound,
        FailedStorageNotFound,
        FailedFileNotSanitized,        
        FailedFileNotEncrypted,        
        FailedToDownloadEncryptedFile,        
        FailedToRenameEncryptedFile,        
        FailedToDecryptFile,        
        FailedToDeleteEncryptedFile,        
        FailedToUploadDecryptedFile,        
        FailedToCopyFileMetadata,
        FailedDbRecordNotFound
    }
}
