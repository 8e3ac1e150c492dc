/*
 * Lists one page of files from a scan after checking that the scan and its storage exist. The
 * steps run in order: look up the scan, look up its storage, fetch the filtered and sorted page,
 * convert each file, then count all matches with the same scan and custom filter. If the scan or
 * storage is missing, the method returns early with a result code and a localized key and message,
 * and Entries is not set. On success the result carries the page, the total number of matches and
 * the size of the page.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class EnumerateFilesDtoQuery : IEnumerateFilesDtoQuery
    {
        private readonly IFileProvider _fileProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly IScanProvider _scanProvider;
        private readonly EnumerateFilesParameters _enumerateFilesParameters;

        public EnumerateFilesDtoQuery(IStorageProvider storageProvider, IScanProvider scanProvider, IFileProvider fileProvider, EnumerateFilesParameters enumerateFilesParameters)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException("storageProvider");
            _scanProvider = scanProvider ?? throw new ArgumentNullException("scanProvider");
            _fileProvider = fileProvider ?? throw new ArgumentNullException("fileProvider");
            _enumerateFilesParameters = enumerateFilesParameters ?? throw new ArgumentNullException("enumerateFilesParameters");
        }

        public async Task<EnumerateFilesDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The parsed parameters are copied into one data-layer filter, which drives both the
            // page query and the count, so the two always use the same scan and filter.
            FileEnumerationFilter fileEnumerationFilter = new FileEnumerationFilter
            {
                ScanId = _enumerateFilesParameters.ScanId,
                StartIndex = _enumerateFilesParameters.StartIndex,
                Count = _enumerateFilesParameters.Count,
                SortingOrder = _enumerateFilesParameters.SortingOrder,
                CustomFileFilter = _enumerateFilesParameters.CustomFileFilter
            };

            // The storage is found through the scan's StorageId, so the caller supplies only a
            // scan ID.
            var scan = await _scanProvider.GetById(fileEnumerationFilter.ScanId, cancellationToken).ConfigureAwait(false);
            if (scan == null)
            {
                return new EnumerateFilesDto
                {
                    Result = EnumerateFilesDto.ResultType.ScanNotFound,
                    ResponseKey = UiLocalizationKey.Files.EnumerateFilesFailedScanNotFound,
                    ResponseMessage = UiLocalizationMessage.Files.EnumerateFilesFailedScanNotFound
                };
            }

            Storage storage = await _storageProvider.GetById(scan.StorageId, cancellationToken).ConfigureAwait(false);
            if (storage == null)
            {
                return new EnumerateFilesDto
                {
                    Result = EnumerateFilesDto.ResultType.StorageNotFound,
                    ResponseKey = UiLocalizationKey.Files.EnumerateFilesFailedStorageNotFound,
                    ResponseMessage = UiLocalizationMessage.Files.EnumerateFilesFailedStorageNotFound
                };
            }

            var files = await _fileProvider.GetAllPagedFilteredAndSorted(fileEnumerationFilter, cancellationToken).ConfigureAwait(false);

            // Every file is converted with the same storage and scan objects, with null as the
            // last argument; ToList materializes the page so that its Count can be reported.
            var fileDtoList = files.Select(e => FileToFileDtoConverter.Convert(e, storage, scan, null)).ToList();

            // The count ignores start index and page size. For example, with 45 matching files,
            // start 40 and count 10, TotalCount is 45 and FilterCount is 5.
            var totalCount = await _fileProvider
                .GetTotalFilesCount(fileEnumerationFilter.ScanId, fileEnumerationFilter.CustomFileFilter, cancellationToken)
                .ConfigureAwait(false);

            return new EnumerateFilesDto
            {
                Result = EnumerateFilesDto.ResultType.Success,
                Entries = fileDtoList,
                TotalCount = totalCount,
                FilterCount = fileDtoList.Count
            };
        }
    }
}
