/*
 * Maps each file type to a phrase that follows a file description in log messages, e.g. Sanitized
 * gives "is sanitized"; any other value throws ArgumentOutOfRangeException.
 */
namespace jalridex.mdcs.post.actions.service;

internal static class FileTypeEnumExtensions
{
    internal static string GetLogInfo(this FileTypeEnum fileTypeEnum)
    {
        return fileTypeEnum switch
        {
            FileTypeEnum.Original => "is original version of a sanitized file",
            FileTypeEnum.Sanitized => "is sanitized",
            FileTypeEnum.Encrypted => "is encrypted",
            FileTypeEnum.Decrypted => "is decrypted",
            FileTypeEnum.NoCdrMapping => "has no CdrFileMapping",
            _ => throw new ArgumentOutOfRangeException(nameof(fileTypeEnum), fileTypeEnum, null)
        };
    }
}
