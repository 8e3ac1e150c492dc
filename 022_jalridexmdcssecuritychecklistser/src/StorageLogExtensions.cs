using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    /// <summary>
    /// The storage's log line as a template with its values; found before 004's plain-string form.
    /// </summary>
    internal static class StorageLogExtensions
    {
        public static TemplateLog GetLogInfo(this Storage storage) =>
            new("{StorageName} (StorageId: {StorageId})", storage.Name, storage.Id);
    }
}
