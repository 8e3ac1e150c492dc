/*
 * Copies a file base model into its DTO, building a new owner DTO field by field from FileOwner. A
 * null input or a null FileOwner throws NullReferenceException. FileToFileDtoConverter uses this
 * for a file's sanitized version.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class FileBaseToFileBaseDto
    {
        public static FileBaseDto Convert(FileBase fileBase)
        {
            return new FileBaseDto
            {
                Id = fileBase.Id,
                ScanId = fileBase.ScanId,
                Name = fileBase.Name,
                Path = fileBase.Path,
                Hash = fileBase.Hash,
                FileOwner = new FileOwnerDto
                {
                    UserId = fileBase.FileOwner.UserId,
                    UserName = fileBase.FileOwner.UserName,
                    FullName = fileBase.FileOwner.FullName,
                    EmailAddress = fileBase.FileOwner.EmailAddress
                },
                Size = fileBase.Size
            };
        }
    }
}
