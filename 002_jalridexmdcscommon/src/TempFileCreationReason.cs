/*
 * String constants naming why a temporary file is created: a non-seekable upload, a client-side
 * encrypted download, or a stream built from content data.
 */
namespace jalridex.mdcs.common;

public static class TempFileCreationReason
{
    public const string UploadNonSeekableStream = "Upload non-seekable stream";
    public const string DownloadClientSideEncryptedFile = "Download client-side encrypted file";
    public const string CreateStreamFromContentData = "Create Stream from ContentData";
}
