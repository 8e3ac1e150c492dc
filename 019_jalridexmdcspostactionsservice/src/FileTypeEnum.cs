/*
 * Lists the file variants, with explicit numeric values from zero to four.
 */
namespace jalridex.mdcs.post.actions.service;

internal enum FileTypeEnum
{
    Original = 0,
    Sanitized = 1,
    Encrypted = 2,
    Decrypted = 3,
    NoCdrMapping = 4
}
