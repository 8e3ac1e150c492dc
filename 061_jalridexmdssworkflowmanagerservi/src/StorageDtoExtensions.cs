/*
 * Builds a log template that names a storage by its name and id, with both values passed as the
 * template's arguments.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal static class StorageDtoExtensions
{
    public static TemplateLog GetDtoLogInfo(this StorageDto storage) =>
        new("(name: {storageName}, id: {storageId})", [storage.Name, storage.Id]);
}
