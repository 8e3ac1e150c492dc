/*
 * Serializes storage, account, cloned-object and scan DTOs into JSON strings for message metadata.
 * One overload covers both destination and source records, and the other covers only the source
 * side. Both overloads serialize every input first and then throw FailedToCreateMessagesException
 * if any result is null, empty or whitespace. A returned tuple therefore never holds a blank
 * field.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;


namespace jalridex.mdss.remediations.service
{
    public static class JsonMetadataHelper
    {
        /// <summary>
        /// Returns, in order: destination storage, destination account, cloned object, scan, source
        /// storage and source account JSON.
        /// </summary>
        public static (string DestinationStorageJson, string DestinationAccountJson, string ClonedObjectJson, string ScanJson, string SourceStorageJson, string SourceAccountJson) BuildMetadataFields(
            NewStorage destinationStorageDto, AccountDto destinationAccountDto,
            FileBaseDto clonedObjectBaseName, ScanDto scan,
            NewStorage sourceStorageDto, AccountDto sourceAccountDto)
        {
            var destinationStorage = JsonParser<NewStorage>.Serialize(destinationStorageDto);
            var destinationAccount = JsonParser<AccountDto>.Serialize(destinationAccountDto);
            var cloned = JsonParser<FileBaseDto>.Serialize(clonedObjectBaseName);
            var scanJson = JsonParser<ScanDto>.Serialize(scan);
            var sourceStorage = JsonParser<NewStorage>.Serialize(sourceStorageDto);
            var sourceAccount = JsonParser<AccountDto>.Serialize(sourceAccountDto);

            // A single blank serialization fails the whole call; no partial tuple is returned.
            if (string.IsNullOrWhiteSpace(destinationStorage) ||
                string.IsNullOrWhiteSpace(destinationAccount) ||
                string.IsNullOrWhiteSpace(cloned) ||
                string.IsNullOrWhiteSpace(scanJson) ||
                string.IsNullOrWhiteSpace(sourceStorage) ||
                string.IsNullOrWhiteSpace(sourceAccount))
            {
                throw new FailedToCreateMessagesException();
            }

            // The null-forgiving operators rest on the blank check above.
            return (destinationStorage!, destinationAccount!, cloned!, scanJson!, sourceStorage!, sourceAccount!);
        }

        /// <summary>
        /// Four-value overload without destination records; its tuple names the fields
        /// ObjectMetadata, ScanMetadata, SourceStorageMetadata and SourceAccountMetadata.
        /// </summary>
        public static (string ObjectMetadata, string ScanMetadata, string SourceStorageMetadata, string SourceAccountMetadata) BuildMetadataFields(
            FileBaseDto clonedObjectBaseName, ScanDto scan,
            NewStorage sourceStorageDto, AccountDto sourceAccountDto)
        {
            var cloned = JsonParser<FileBaseDto>.Serialize(clonedObjectBaseName);
            var scanJson = JsonParser<ScanDto>.Serialize(scan);
            var sourceStorage = JsonParser<NewStorage>.Serialize(sourceStorageDto);
            var sourceAccount = JsonParser<AccountDto>.Serialize(sourceAccountDto);

            if (string.IsNullOrWhiteSpace(cloned) ||
                string.IsNullOrWhiteSpace(scanJson) ||
                string.IsNullOrWhiteSpace(sourceStorage) ||
                string.IsNullOrWhiteSpace(sourceAccount))
            {
                throw new FailedToCreateMessagesException();
            }

            return (cloned!, scanJson!, sourceStorage!, sourceAccount!);
        }
    }
}
