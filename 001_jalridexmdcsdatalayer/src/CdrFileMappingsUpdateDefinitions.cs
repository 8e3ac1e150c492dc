/*
 * Produces MongoDB update definitions for a CDR file mapping record, each of which either sets or
 * clears one of its four mapping slots: original, sanitized, encrypted or decrypted. Every method
 * returns an unapplied definition, so several can be merged with the update builder's Combine and
 * written in one update call.
 */
using MongoDB.Driver;
using jalridex.mdcs.common.Classes.Exceptions;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

public static class CdrFileMappingsUpdateDefinitions
{
    /// <summary>
    /// Replaces the whole embedded mapping object in one step; no fields of the previously stored
    /// mapping are kept.
    /// </summary>
    public static UpdateDefinition<CdrFileMapping> SetOriginalFileMapping(FileMapping originalFileMapping)
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.OriginalFile, originalFileMapping);
    }

    public static UpdateDefinition<CdrFileMapping> SetSanitizedFileMapping(FileMapping sanitizedFileMapping)
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.SanitizedFile, sanitizedFileMapping);
    }

    public static UpdateDefinition<CdrFileMapping> SetEncryptedFileMapping(FileMapping encryptedFileMapping)
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.EncryptedFile, encryptedFileMapping);
    }

    public static UpdateDefinition<CdrFileMapping> SetDecryptedFileMapping(FileMapping decryptedFileMapping)
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.DecryptedFile, decryptedFileMapping);
    }

    /// <summary>
    /// Clearing writes an explicit null through $set instead of using $unset, so the stored
    /// document keeps the OriginalFile key with a null value.
    /// </summary>
    public static UpdateDefinition<CdrFileMapping> RemoveOriginalFileMappingUpdateDefinition()
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.OriginalFile, null);
    }
    
    public static UpdateDefinition<CdrFileMapping> RemoveSanitizedFileMappingUpdateDefinition()
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.SanitizedFile, null);
    }

    public static UpdateDefinition<CdrFileMapping> RemoveEncryptedFileMappingUpdateDefinition()
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.EncryptedFile, null);
    }
    
    public static UpdateDefinition<CdrFileMapping> RemoveDecryptedFileMappingUpdateDefinition()
    {
        return Builders<CdrFileMapping>.Update.Set(f => f.DecryptedFile, null);
    }
}
