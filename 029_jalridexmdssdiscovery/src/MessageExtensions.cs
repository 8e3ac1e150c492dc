/*
 * Builds structured log templates for scans and storages. StorageType must be set, since its
 * ProtocolType is read directly.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery;

public static class MessageExtensions
{
    public static TemplateLog GetLogInfo(this ScanMessage scanMessage) => new("(ID: {scanId}, type: {scanType})", scanMessage.Id, scanMessage.ScanType);
    public static TemplateLog GetLogInfo(this StorageMessage storageMessage) => new("(name: {storageName}, protocolType: {protocolType})", storageMessage.Name, storageMessage.StorageType.ProtocolType);
}
