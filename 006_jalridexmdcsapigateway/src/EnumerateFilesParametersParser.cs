/*
 * Turns raw query-string values for file enumeration into typed parameters, checking them in a
 * fixed order: scan ID, start index, count, then sorting order. The first failure returns an
 * object marked Error, with the localized key and message for that field and no other values set.
 * On success it returns the trimmed scan ID, the parsed numbers, the sorting order and a custom
 * filter built from the search and result texts.
 */
using System;
using jalridex.mdcs.models;
using jalridex.mdcs.common;

namespace jalridex.mdcs.api.gateway
{
    internal static class EnumerateFilesParametersParser
    {
        public static EnumerateFilesParameters Parse(string scanId, string startIndex, string count, string sortingOrder, string search, string result)
        {
            // Null, empty or whitespace-only scan IDs fail here; any other ID is only trimmed
            // later and not checked further.
            if (scanId.IsNullOrWhiteSpace())
                return new EnumerateFilesParameters()
                {
                    ResponseKey = UiLocalizationKey.Files.UnableToParseGivenScanId,
                    ResponseMessage = UiLocalizationMessage.Files.UnableToParseGivenScanId,
                    Result = RestResponse.ResultType.Error
                };

            // A parse failure and a negative value return the same error, so both "abc" and "-1"
            // are reported as an unparseable start index; zero is accepted.
            if (!int.TryParse(startIndex, out int parsedStartIndex))
                return CreateUnableToParseGivenStartIndexResult();

            if (parsedStartIndex < 0)
                return CreateUnableToParseGivenStartIndexResult();

            if (!int.TryParse(count, out int parsedCount))
                return CreateUnableToParseGivenCountResult();

            // Zero passes this check, so a count of 0 is valid here.
            if (parsedCount < 0)
                return CreateUnableToParseGivenCountResult();

            var parsedSortingOrder = SortingOrder.Ascending;
            // An empty or missing sorting order falls back to SortingOrder.Ascending; only a supplied
            // value is validated.
            if (!sortingOrder.IsNullOrWhiteSpace())
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings; IsDefined
                // then rejects numbers with no named member, so "5" parses but fails unless
                // SortingOrder defines 5.
                if (!Enum.TryParse(sortingOrder, out parsedSortingOrder))
                    return CreateUnableToParseGivenSortingOrderResult();

                if (!Enum.IsDefined(typeof(SortingOrder), parsedSortingOrder))
                    return CreateUnableToParseGivenSortingOrderResult();
            }

            // The search and result texts are passed to the filter as given, whether empty or not;
            // the filter methods decide what each value means.
            CustomFileFilter customFileFilter = new CustomFileFilter();
            customFileFilter.AddSearchFilter(search);
            customFileFilter.AddResultFilter(result);

            return new EnumerateFilesParameters()
            {
                ScanId = scanId.Trim(),
                StartIndex = parsedStartIndex,
                Count = parsedCount,
                SortingOrder = parsedSortingOrder,
                CustomFileFilter = customFileFilter,
                Result = RestResponse.ResultType.Success
            };
        }

        /// <summary>
        /// Each error factory sets only the key, the message and the Error result, so the numeric
        /// fields keep their default values.
        /// </summary>
        private static EnumerateFilesParameters CreateUnableToParseGivenSortingOrderResult()
        {
            return new EnumerateFilesParameters()
            {
                ResponseKey = UiLocalizationKey.Files.UnableToParseGivenSortingOrder,
                ResponseMessage = UiLocalizationMessage.Files.UnableToParseGivenSortingOrder,
                Result = RestResponse.ResultType.Error
            };
        }

        private static EnumerateFilesParameters CreateUnableToParseGivenCountResult()
        {
            return new EnumerateFilesParameters()
            {
                ResponseKey = UiLocalizationKey.Files.UnableToParseGivenCount,
                ResponseMessage = UiLocalizationMessage.Files.UnableToParseGivenCount,
                Result = RestResponse.ResultType.Error
            };
        }

        private static EnumerateFilesParameters CreateUnableToParseGivenStartIndexResult()
        {
            return new EnumerateFilesParameters()
            {
                ResponseKey = UiLocalizationKey.Files.UnableToParseGivenStartIndex,
                ResponseMessage = UiLocalizationMessage.Files.UnableToParseGivenStartIndex,
                Result = RestResponse.ResultType.Error
            };
        }
    }
}
