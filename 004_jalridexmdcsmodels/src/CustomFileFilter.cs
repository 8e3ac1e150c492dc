/*
 * Collects optional search and result criteria for files and turns them into one MongoDB filter
 * over File documents. Callers add criteria first and then call GetFilterDefinition. Blank values
 * are dropped when added, and each kind can be set once. The criteria that are set are combined
 * with And, and no criteria at all match every document.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;

namespace jalridex.mdcs.models;

public sealed class CustomFileFilter
{
    private enum FilesScanFilterType
    {
        FileSearch,
        FileResult
    }

    private const string ProcessingFailedSearchTerm = "failed";
    private const string ProcessingCanceledSearchTerm = "canceled";

    /// <summary>
    /// Holds at most one value per filter kind; the order of iteration does not change the combined
    /// And filter.
    /// </summary>
    private readonly Dictionary<FilesScanFilterType, string> _values = new();

    public void AddSearchFilter(string searchTerm)
    {
        AddFilterIfNotWhiteSpace(FilesScanFilterType.FileSearch, searchTerm);
    }

    public void AddResultFilter(string result)
    {
        AddFilterIfNotWhiteSpace(FilesScanFilterType.FileResult, result);
    }

    private void AddFilterIfNotWhiteSpace(FilesScanFilterType filesScanFilterType, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        // Dictionary.Add throws on a second non-blank value of the same kind, so each filter can
        // be added only once per instance.
        _values.Add(filesScanFilterType, value);
    }

    public FilterDefinition<File> GetFilterDefinition()
    {
        if (!_values.Any())
        {
            return Builders<File>.Filter.Empty;
        }

        List<FilterDefinition<File>> filterDefinitions = new();
        foreach (var (key, value) in _values)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Builders<File>.Filter.Empty;
            }

            switch (key)
            {
                case FilesScanFilterType.FileSearch:
                    // Case-insensitive substring match on the name; the term is regex-escaped, so
                    // "a.b" matches only a literal dot.
                    filterDefinitions.Add(
                        Builders<File>.Filter.Regex(e => e.Name, ContainsRegex(value))
                        );
                    break;
                case FilesScanFilterType.FileResult:
                    // The words failed and canceled, in any case, select files by processing state
                    // instead of by scan outcome.
                    if (IsSearchFilterProcessingFailed(value))
                    {
                        filterDefinitions.Add(
                            Builders<File>.Filter.Eq(file => file.ProcessingState, ProcessingState.Failed)
                            );
                    }
                    else if (IsSearchFilterProcessingCanceled(value))
                    {
                        filterDefinitions.Add(
                            Builders<File>.Filter.Eq(file => file.ProcessingState, ProcessingState.Canceled)
                            );
                    }
                    else
                    {
                        // Any other value is a case-insensitive prefix match on the scan outcome,
                        // so "block" matches "Blocked"; the null checks exclude files that lack a
                        // scan result.
                        filterDefinitions.Add(
                            Builders<File>.Filter.Where(file =>
                                file.ScanResult != null
                                && file.ScanResult.ProcessInfo != null
                                && file.ScanResult.ProcessInfo.Result != null
                                && file.ScanResult.ProcessInfo.Result.ToLower().StartsWith(value.ToLower()))
                            );
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unexpected filter type: {key}");
            }
        }

        return Builders<File>.Filter.And(filterDefinitions);
    }

    private static string ContainsRegex(string value)
    {
        // Builds the /pattern/i form, which the driver reads as the escaped pattern with the
        // case-insensitive option.
        return "/" + Regex.Escape(value) + "/i";
    }

    private static bool IsSearchFilterProcessingFailed(string filterValue)
    {
        return ProcessingFailedSearchTerm == filterValue.ToLower();
    }

    private static bool IsSearchFilterProcessingCanceled(string filterValue)
    {
        return ProcessingCanceledSearchTerm == filterValue.ToLower();
    }
}
