/*
 * Builds a RemediationActionPreProcessRpcEvent for one file and action. It serializes the file
 * itself, takes the scan, storage and account metadata as prepared strings, and derives the
 * protocol type and message priority from the storage and scan.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using System;
using System.Text;

namespace jalridex.mdss.remediations.service
{
    internal static class RemediationActionPreProcessRpcEventFactory
    {
        public static RemediationActionPreProcessRpcEvent Create(
            FileDto file,
            NewStorage storage,
            ScanDto scan,
            string scanMetadata,
            string sourceStorageMetadata,
            string sourceAccountMetadata,
            RemediationActionType action,
            string tenantId)
        {
            // Only a null serialization result throws here, whereas JsonMetadataHelper also
            // rejects empty or whitespace output.
            var fileJson = JsonParser<FileBaseDto>.Serialize(file) ?? throw new FailedToCreateMessagesException();

            // The storage object supplies only the protocol type; its metadata comes from the
            // sourceStorageMetadata argument.
            var protocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType);

            return new RemediationActionPreProcessRpcEvent
            {
                Action = action,
                ObjectMetadata = fileJson,
                StorageMetadata = sourceStorageMetadata,
                AccountMetadata = sourceAccountMetadata,
                ScanMetadata = scanMetadata,
                StorageProtocolType = protocolType,
                MessagePriority = scan.Priority,
                TenantId = tenantId
            };
        }
    }
}
