/*
 * Works out which stored copy in a CDR file mapping (original, sanitized, encrypted or decrypted)
 * a given file is, then records a new storage location for that copy or detaches it from the
 * mapping. Both public write methods first call GetFileCdrMappingMatch, which loads one mapping by
 * the file's path and hash and classifies the file against it. The result picks the update
 * definition sent through the injected provider. A file with no mapping is left untouched.
 * Removing an original copy while no other copy is recorded deletes the whole mapping document.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.models;
using MongoDB.Driver;
using jalridex.mdcs.common;

namespace jalridex.mdcs.post.actions.service;

internal sealed class PostActionCdrFileMappingHelper : IPostActionCdrFileMappingHelper
{
    /// <summary>
    /// All reads, updates and deletes of mapping documents go through this provider; the
    /// constructor rejects null, so it is always set.
    /// </summary>
    private readonly ICdrFileMappingsProvider _cdrFileMappingsProvider;

    public PostActionCdrFileMappingHelper(ICdrFileMappingsProvider cdrFileMappingsProvider)
    {
        _cdrFileMappingsProvider = cdrFileMappingsProvider ?? throw new ArgumentNullException(nameof(cdrFileMappingsProvider));
    }


    /// <summary>
    /// Points the mapping slot that matches sourceFile at the uploaded copy: the new StorageId plus
    /// the Etag and Path from uploadFileResult. Cancellation is checked once, before the lookup.
    /// </summary>
    public async Task UpdateFileMappingWithNewStorageDetails(FileBase sourceFile, string destinationStorageId,
        UploadFileResult uploadFileResult, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (fileMappingTypeEnum, cdrFileMapping) =
            await GetFileCdrMappingMatch(sourceFile)
                .ConfigureAwait(false);

        // An unmapped file is not an error; the method returns without writing anything.
        if (fileMappingTypeEnum is FileTypeEnum.NoCdrMapping)
        {
            return;
        }

        var fileMapping = new FileMapping
        {
            StorageId = destinationStorageId,
            Etag = uploadFileResult.Etag,
            Path = uploadFileResult.Path
        };

        // Each matched type writes only its own slot, so the other three copies recorded in the
        // mapping stay as they were.
        var updateDefinition = fileMappingTypeEnum switch
        {
            FileTypeEnum.Original => CdrFileMappingsUpdateDefinitions.SetOriginalFileMapping(fileMapping),
            FileTypeEnum.Sanitized => CdrFileMappingsUpdateDefinitions.SetSanitizedFileMapping(fileMapping),
            FileTypeEnum.Encrypted => CdrFileMappingsUpdateDefinitions.SetEncryptedFileMapping(fileMapping),
            FileTypeEnum.Decrypted => CdrFileMappingsUpdateDefinitions.SetDecryptedFileMapping(fileMapping),
            _ => throw new ArgumentOutOfRangeException(nameof(fileMappingTypeEnum), fileMappingTypeEnum, null)
        };

        await UpdateFileMapping(cdrFileMapping.Id, updateDefinition, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the classification together with the loaded mapping. When the type is NoCdrMapping
    /// the mapping may be null, so callers must test the type before reading the mapping.
    /// </summary>
    public async Task<(FileTypeEnum fileTypeEnum, CdrFileMapping cdrFileMapping)> GetFileCdrMappingMatch(FileBase fileBase)
    {
        var cdrFileMapping = await GetFileCdrMapping(fileBase.Path, fileBase.Hash)
            .ConfigureAwait(false);

        var cdrMatchType = GetFileTypeBasedOnCdrMapping(cdrFileMapping, fileBase.Path, fileBase.Hash);

        return (cdrMatchType, cdrFileMapping);
    }

    /// <summary>
    /// The provider is queried by both path and hash. A null result is turned into NoCdrMapping by
    /// the null check in GetFileTypeBasedOnCdrMapping.
    /// </summary>
    private async Task<CdrFileMapping> GetFileCdrMapping(string filePath, string fileHash)
    {
        return await _cdrFileMappingsProvider.GetLatestByFilePathAndHash(filePath, fileHash)
                    .ConfigureAwait(false);
    }

    private async Task UpdateFileMapping(string cdrFileMappingId,
        UpdateDefinition<CdrFileMapping> updateDefinition, CancellationToken cancellationToken)
    {
        await _cdrFileMappingsProvider
            .UpdateFileMapping(cdrFileMappingId, updateDefinition, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Detaches sourceFile's copy from its CDR mapping. When that copy is the only one left, the
    /// whole mapping is deleted instead.
    /// </summary>
    public async Task RemoveFileMapping(FileBase sourceFile, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var (fileMappingTypeEnum, cdrFileMapping) =
            await GetFileCdrMappingMatch(sourceFile)
                .ConfigureAwait(false);

        // Only an original copy with no sanitized, encrypted or decrypted sibling deletes the
        // document. An original with any sibling falls through and has just its slot removed. This
        // branch runs only when the type is Original, so cdrFileMapping is never null here.
        if (fileMappingTypeEnum is FileTypeEnum.Original &&
            cdrFileMapping.SanitizedFile is null &&
            cdrFileMapping.EncryptedFile is null &&
            cdrFileMapping.DecryptedFile is null)
        {
            await _cdrFileMappingsProvider.Delete(cdrFileMapping.Id, cancellationToken)
                .ConfigureAwait(false);
            return;
        }

        // NoCdrMapping gives a null definition instead of throwing, because an unmapped file has
        // nothing to remove.
        var updateDefinition = fileMappingTypeEnum switch
        {
            FileTypeEnum.Original => CdrFileMappingsUpdateDefinitions.RemoveOriginalFileMappingUpdateDefinition(),
            FileTypeEnum.Sanitized => CdrFileMappingsUpdateDefinitions.RemoveSanitizedFileMappingUpdateDefinition(),
            FileTypeEnum.Encrypted => CdrFileMappingsUpdateDefinitions.RemoveEncryptedFileMappingUpdateDefinition(),
            FileTypeEnum.Decrypted => CdrFileMappingsUpdateDefinitions.RemoveDecryptedFileMappingUpdateDefinition(),
            FileTypeEnum.NoCdrMapping => null,
            _ => throw new ArgumentOutOfRangeException(nameof(fileMappingTypeEnum), fileMappingTypeEnum, null)
        };

        // Stops here so the provider is never called with a null definition or a missing mapping
        // id.
        if (updateDefinition == null)
        {
            return;
        }

        await UpdateFileMapping(cdrFileMapping.Id, updateDefinition, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Classifies a file by testing groups of slots from largest to smallest: all four slots, then
    /// each group of three, then each pair, then each single slot. Within a group the file's path
    /// picks the slot. If a group check passes but no path in the group matches, the search falls
    /// through to the next group.
    /// </summary>
    private static FileTypeEnum GetFileTypeBasedOnCdrMapping(CdrFileMapping cdrFileMapping, string filePath, string fileHash)
    {
        if (cdrFileMapping is null)
        {
            return FileTypeEnum.NoCdrMapping;
        }

        // The four-slot group passes when StringExtensions.Equals accepts every slot's etag
        // together with the file hash. The path checks below then pick the slot.
        if (StringExtensions.Equals(
            cdrFileMapping.OriginalFile?.Etag,
            cdrFileMapping.SanitizedFile?.Etag,
            cdrFileMapping.EncryptedFile?.Etag,
            cdrFileMapping.DecryptedFile?.Etag,
            fileHash))
        {
            // A null slot yields a null Path, which fails this comparison unless filePath is
            // itself null.
            if (cdrFileMapping.OriginalFile?.Path == filePath)
            {
                return FileTypeEnum.Original;
            }

            if (cdrFileMapping.SanitizedFile?.Path == filePath)
            {
                return FileTypeEnum.Sanitized;
            }

            if (cdrFileMapping.EncryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Encrypted;
            }

            if (cdrFileMapping.DecryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Decrypted;
            }
        }

        // Three-slot groups leave out one slot each. The order is: without decrypted, without
        // sanitized, without original.
        if (StringExtensions.Equals(
            cdrFileMapping.OriginalFile?.Etag,
            cdrFileMapping.SanitizedFile?.Etag,
            cdrFileMapping.EncryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.OriginalFile?.Path == filePath)
            {
                return FileTypeEnum.Original;
            }

            if (cdrFileMapping.SanitizedFile?.Path == filePath)
            {
                return FileTypeEnum.Sanitized;
            }

            if (cdrFileMapping.EncryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Encrypted;
            }
        }

        if (StringExtensions.Equals(
            cdrFileMapping.OriginalFile?.Etag,
            cdrFileMapping.DecryptedFile?.Etag,
            cdrFileMapping.EncryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.OriginalFile?.Path == filePath)
            {
                return FileTypeEnum.Original;
            }

            if (cdrFileMapping.DecryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Decrypted;
            }

            if (cdrFileMapping.EncryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Encrypted;
            }
        }

        // This group, without encrypted, is checked after the one without sanitized. When more
        // than one group could pass, this order decides which type is returned.
        if (StringExtensions.Equals(
            cdrFileMapping.OriginalFile?.Etag,
            cdrFileMapping.SanitizedFile?.Etag,
            cdrFileMapping.DecryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.OriginalFile?.Path == filePath)
            {
                return FileTypeEnum.Original;
            }

            if (cdrFileMapping.SanitizedFile?.Path == filePath)
            {
                return FileTypeEnum.Sanitized;
            }

            if (cdrFileMapping.DecryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Decrypted;
            }
        }

        if (StringExtensions.Equals(
            cdrFileMapping.SanitizedFile?.Etag,
            cdrFileMapping.DecryptedFile?.Etag,
            cdrFileMapping.EncryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.SanitizedFile?.Path == filePath)
            {
                return FileTypeEnum.Sanitized;
            }

            if (cdrFileMapping.DecryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Decrypted;
            }

            if (cdrFileMapping.EncryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Encrypted;
            }
        }

        // Pairs are tried in a fixed order: original+sanitized, original+encrypted,
        // original+decrypted, sanitized+encrypted, sanitized+decrypted, encrypted+decrypted.
        if (StringExtensions.Equals(
            cdrFileMapping.OriginalFile?.Etag,
            cdrFileMapping.SanitizedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.OriginalFile?.Path == filePath)
            {
                return FileTypeEnum.Original;
            }

            if (cdrFileMapping.SanitizedFile?.Path == filePath)
            {
                return FileTypeEnum.Sanitized;
            }
        }

        if (StringExtensions.Equals(
            cdrFileMapping.OriginalFile?.Etag,
            cdrFileMapping.EncryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.OriginalFile?.Path == filePath)
            {
                return FileTypeEnum.Original;
            }

            if (cdrFileMapping.EncryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Encrypted;
            }
        }

        if (StringExtensions.Equals(
            cdrFileMapping.OriginalFile?.Etag,
            cdrFileMapping.DecryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.OriginalFile?.Path == filePath)
            {
                return FileTypeEnum.Original;
            }

            if (cdrFileMapping.DecryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Decrypted;
            }
        }

        if (StringExtensions.Equals(
            cdrFileMapping.SanitizedFile?.Etag,
            cdrFileMapping.EncryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.SanitizedFile?.Path == filePath)
            {
                return FileTypeEnum.Sanitized;
            }

            if (cdrFileMapping.EncryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Encrypted;
            }
        }

        if (StringExtensions.Equals(
            cdrFileMapping.SanitizedFile?.Etag,
            cdrFileMapping.DecryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.SanitizedFile?.Path == filePath)
            {
                return FileTypeEnum.Sanitized;
            }

            if (cdrFileMapping.DecryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Decrypted;
            }
        }

        if (StringExtensions.Equals(
            cdrFileMapping.EncryptedFile?.Etag,
            cdrFileMapping.DecryptedFile?.Etag,
            fileHash))
        {
            if (cdrFileMapping.EncryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Encrypted;
            }

            if (cdrFileMapping.DecryptedFile?.Path == filePath)
            {
                return FileTypeEnum.Decrypted;
            }
        }

        // Past the groups the path is no longer checked. For example, a file whose hash equals
        // only SanitizedFile's etag is classified as Sanitized, even if its path differs from that
        // slot's path.
        if (string.Equals(cdrFileMapping.OriginalFile?.Etag, fileHash))
        {
            return FileTypeEnum.Original;
        }

        if (string.Equals(cdrFileMapping.SanitizedFile?.Etag, fileHash))
        {
            return FileTypeEnum.Sanitized;
        }

        if (string.Equals(cdrFileMapping.EncryptedFile?.Etag, fileHash))
        {
            return FileTypeEnum.Encrypted;
        }

        if (cdrFileMapping.DecryptedFile?.Etag == fileHash)
        {
            return FileTypeEnum.Decrypted;
        }

        // No group and no single etag matched the hash, so the file is treated as having no
        // mapping.
        return FileTypeEnum.NoCdrMapping;
    }
}
