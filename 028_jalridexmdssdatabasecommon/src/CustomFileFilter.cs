/*
 * Narrows an EF Core query over File entities using optional criteria set on the object. Each
 * criterion that is set becomes one predicate expression. A null or empty criterion adds no
 * condition. GetFilterDefinition gathers the predicates in a fixed order and chains them as
 * successive Where calls, so a file must satisfy every active predicate. The predicates stay as
 * expression trees so that EF Core can translate them to SQL.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using jalridex.mdcs.common;
using Microsoft.EntityFrameworkCore;
using LinqKit;

namespace jalridex.mdss.database.common
{
    /// <summary>
    /// A criterion left null, or given as an empty collection, adds no condition; it does not mean
    /// "match nothing".
    /// </summary>
    public sealed class CustomFileFilter
    {
        // Constants
        private const short DlpInfoVerdictFoundMatchedData = 1;
        private const short DlpInfoVerdictSuspicious = 2;

        // Simple date filters
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; init; }

        // String filters
        public string? SearchFilter { get; init; }

        // Multi-select filters
        public IEnumerable<string>? ScanIdFilter { get; init; }
        /// <summary>
        /// For the multi-select filters, duplicates are removed first. One distinct value is
        /// compared with ==, and several are matched with Contains, which EF Core translates to an
        /// IN list.
        /// </summary>
        public IEnumerable<ProcessingState>? ProcessingStateFilter { get; set; }
        public IEnumerable<ResultI>? ResultFilter { get; set; }
        public IEnumerable<ScanInstanceResultI>? ScanAllResultIFilter { get; init; }
        public IEnumerable<SandboxVerdict>? SandboxVerdictFilter { get; init; }
        /// <summary>
        /// Values are cast to short before comparison. In the default unchecked context an int
        /// outside the short range wraps, so 70000 becomes 4464.
        /// </summary>
        public IEnumerable<int>? ScanResultICountFilter { get; init; }
        public IEnumerable<int>? VulnerabilityCountFilter { get; init; }
        /// <summary>
        /// true keeps verdicts 1 or 2, false keeps non-null verdicts other than those, and null
        /// applies no DLP condition.
        /// </summary>
        public bool? DlpDetectionFilter { get; init; }
        public IEnumerable<ObjectActionType>? RemediationsFilter { get; init; }
        /// <summary>
        /// These nullable flags are tri-state: null skips the condition, while true or false must
        /// match exactly.
        /// </summary>
        public bool? HasVulnerabilities { get; set; }
        public bool? HasBlockedFileVersions { get; set; }
        public bool? SkippedScan { get; set; }

        /// <summary>
        /// Applies all filters to the query and returns a filtered queryable.
        /// </summary>
        public IQueryable<File> GetFilterDefinition(IQueryable<File> filter)
        {
            // Building all expressions first and then applying them keeps GetFilterDefinition free
            // of side effects on the passed query. It returns a new composed query.
            var expressions = GetAllFilterExpressions();
            return ApplyFilters(filter, expressions);
        }

        /// <summary>
        /// Collects all filter expressions from the filter properties
        /// </summary>
        private List<Expression<Func<File, bool>>> GetAllFilterExpressions()
        {
            // The order here only affects the order of Where calls. The predicates are combined
            // with AND, so the set of matched files is the same in any order.
            var filters = new List<Expression<Func<File, bool>>>();

            // Date filters
            AddDateFilters(filters);

            // String filters
            AddSearchFilter(filters);

            // Complex filters (using LINQ builder pattern)
            AddComplexFilters(filters);

            return filters;
        }

        private void AddDateFilters(List<Expression<Func<File, bool>>> filters)
        {
            if (StartDate.HasValue)
            {
                // Because the comparison is strict, a file discovered exactly at StartDate is
                // excluded. The same applies to EndDate below.
                filters.Add(x => x.DiscoveryStarted > StartDate);
            }
            if (EndDate.HasValue)
            {
                filters.Add(x => x.DiscoveryStarted < EndDate);
            }
        }

        private void AddSearchFilter(List<Expression<Func<File, bool>>> filters)
        {
            if (!string.IsNullOrEmpty(SearchFilter))
            {
                // An empty or null search is skipped. Otherwise the escaped text is wrapped in %
                // wildcards, giving a case-insensitive substring match on Name, so "rep" matches
                // "Report.pdf".
                var sanitized = SanitizeLikePattern(SearchFilter);
                filters.Add(s => EF.Functions.ILike(s.Name, $"%{sanitized}%", "\\"));
            }
        }

        /// <summary>
        /// Escapes special LIKE/ILIKE pattern characters (\, %, _, [) in user input
        /// to prevent wildcard injection
        /// </summary>
        private static string SanitizeLikePattern(string input)
        {
            // Backslash must be doubled first; otherwise the backslashes added for %, _ and [
            // would be escaped again. Example: "a_b" becomes "a\_b", which ILIKE matches only as
            // the literal text "a_b". The query names backslash as the ESCAPE character, because
            // EF Core's ILike otherwise sends ESCAPE ''.
            return input.Replace("\\", "\\\\")
                        .Replace("%", "\\%")
                        .Replace("_", "\\_")
                        .Replace("[", "\\[");
        }

        private void AddComplexFilters(List<Expression<Func<File, bool>>> filters)
        {
            // Each getter returns null when its criterion is unset. The array may therefore hold
            // any number of nulls, which are dropped below.
            var complexFilters = new[]
            {
                GetScanIdFilterExpression(),
                GetProcessingStateFilterExpression(),
                GetResultFilterExpression(),
                GetScanAllResultIFilterExpression(),
                GetSandboxVerdictFilterExpression(),
                GetVulnerabilityCountFilterExpression(),
                GetDlpDetectionFilterExpression(),
                GetHasVulnerabilitiesFilterExpression(),
                GetRemediationsFilterExpression(),
                GetHasBlockedFileVersionsFilterExpression(),
                GetSkippedScanFilterExpression()
            };

            foreach (var o in complexFilters.Where(o => o != null))
            {
                // The null-forgiving operator only quiets the compiler, because the Where above
                // already removed nulls.
                filters.Add(o!);
            }
        }

        /// <summary>
        /// Applies filters using classic fold/aggregate pattern
        /// </summary>
        private static IQueryable<File> ApplyFilters(
            IQueryable<File> query,
            IEnumerable<Expression<Func<File, bool>>> filters)
        {
            // Each step wraps the previous query in another Where. For filters [a, b] the result
            // is query.Where(a).Where(b), which EF Core emits as a AND b. An empty list returns
            // the query unchanged.
            return filters.Aggregate(query, (current, filter) => current.Where(filter));
        }

        private Expression<Func<File, bool>>? GetSkippedScanFilterExpression()
        {

            if (!SkippedScan.HasValue)
                return null;


            // With SkippedScan set to false, only files whose SkippedScan is false are kept,
            // rather than the condition being dropped.
            return x => x.SkippedScan == SkippedScan.Value;
        }

        private Expression<Func<File, bool>>? GetScanIdFilterExpression()
        {
            if (ScanIdFilter == null || !ScanIdFilter.Any())
                return null;

            // Distinct lets an input like ["a", "a"] take the single-value == path.
            var scanIds = ScanIdFilter.Distinct().ToList();

            // Optimize for single value
            if (scanIds.Count == 1)
            {
                var singleScanId = scanIds[0];
                return x => x.ScanId == singleScanId;
            }

            // For multiple values, checking against the in-memory list is usually fine.
            return x => scanIds.Contains(x.ScanId);
        }

        private Expression<Func<File, bool>>? GetProcessingStateFilterExpression()
        {
            if (ProcessingStateFilter == null || !ProcessingStateFilter.Any())
                return null;

            var processingStates = ProcessingStateFilter.Distinct().ToList();

            // Optimize for single value
            if (processingStates.Count == 1)
            {
                var singleState = processingStates[0];
                return x => x.ProcessingState == singleState;
            }

            // ProcessingState lives on File itself, so unlike the result filters this one needs no
            // ScanResult null check.
            return x => processingStates.Contains(x.ProcessingState);
        }

        private Expression<Func<File, bool>>? GetResultFilterExpression()
        {
            if (ResultFilter == null || !ResultFilter.Any())
                return null;

            var results = ResultFilter.Distinct().ToList();

            // Optimize for single value
            if (results.Count == 1)
            {
                var singleResult = results[0];
                // When this filter is active, files without a ScanResult never match, whatever
                // values are selected.
                return x => x.ScanResult != null && x.ScanResult.ResultI == singleResult;
            }

            return x => x.ScanResult != null && results.Contains(x.ScanResult.ResultI);
        }

        private Expression<Func<File, bool>>? GetScanAllResultIFilterExpression()
        {
            // This method merges two independent criteria into one expression. It returns null if
            // neither is set, one predicate if only one is set, and their AND if both are set.
            Expression<Func<File, bool>>? combinedFilter = null;

            // Handle ScanAllResultIFilter
            if (ScanAllResultIFilter != null && ScanAllResultIFilter.Any())
            {
                // The enum values are cast to short so they compare against ScanAllResultI as
                // short values.
                var resultIFilters = ScanAllResultIFilter
                    .Distinct()
                    .Select(x => (short)x)
                    .ToList();

                // Optimize for single value
                if (resultIFilters.Count == 1)
                {
                    var singleResult = resultIFilters[0];
                    combinedFilter = x => x.ScanResult != null && x.ScanResult.ScanAllResultI == singleResult;
                }
                else
                {
                    combinedFilter = x => x.ScanResult != null && resultIFilters.Contains(x.ScanResult.ScanAllResultI);
                }
            }

            // Handle ScanResultICountFilter
            if (ScanResultICountFilter != null && ScanResultICountFilter.Any())
            {
                var totalDetections = ScanResultICountFilter.Distinct().Select(x => (short)x).ToList();
                
                // Optimize for single value
                Expression<Func<File, bool>>? totalFilter;
                if (totalDetections.Count == 1)
                {
                    var singleCount = totalDetections[0];
                    // Comparing a short to a nullable TotalDetections is false when
                    // TotalDetections is null, so files with no total are excluded here too.
                    totalFilter = x => x.ScanResult != null && x.ScanResult.TotalDetections == singleCount;
                }
                else
                {
                    // The HasValue check comes before .Value so that Contains only sees non-null
                    // totals. Null totals never match.
                    totalFilter = x => x.ScanResult != null && 
                                       x.ScanResult.TotalDetections.HasValue && 
                                       totalDetections.Contains(x.ScanResult.TotalDetections.Value);
                }

                // LinqKit's And joins the two lambdas into a single expression body. For example,
                // selecting result X and count 2 keeps only files matching both.
                combinedFilter = combinedFilter != null 
                    ? combinedFilter.And(totalFilter) 
                    : totalFilter;
            }

            return combinedFilter;
        }

        private Expression<Func<File, bool>>? GetSandboxVerdictFilterExpression()
        {
            if (SandboxVerdictFilter == null || !SandboxVerdictFilter.Any())
                return null;

            var results = SandboxVerdictFilter.Distinct().ToList();

            // Optimize for single value
            if (results.Count == 1)
            {
                var singleResult = results[0];        
                // Files with no ScanResult or no sandbox verdict are excluded for every selection.
                return x => x.ScanResult != null 
                            && x.ScanResult.SandboxVerdict != null 
                            && x.ScanResult.SandboxVerdict == singleResult;
            }

            return x => x.ScanResult != null
                        && x.ScanResult.SandboxVerdict != null 
                        && results.Contains(x.ScanResult.SandboxVerdict.Value);
        }

        private Expression<Func<File, bool>>? GetVulnerabilityCountFilterExpression()
        {
            if (VulnerabilityCountFilter == null || !VulnerabilityCountFilter.Any())
                return null;

            // The counts are cast to short to match Vulnerabilities, with the same wrap-around as
            // the other count filters for values beyond the short range.
            var vulnerabilityCounts = VulnerabilityCountFilter.Distinct().Select(x => (short)x).ToList();
            
            // Handle the special case where 0 means no vulnerabilities
            if (vulnerabilityCounts.Contains(0))
            {
                // Selecting 0 also matches a null Vulnerabilities value. For input {0, 3} the
                // filter keeps null, 0 or 3. Because this branch always returns, the code below
                // only ever sees lists without 0.
                var nonZeroCounts = vulnerabilityCounts.Where(x => x != 0).ToList();
                
                if (nonZeroCounts.Count == 0)
                {
                    // Only 0 selected - show files with no vulnerabilities
                    return x => x.ScanResult != null && 
                               (x.ScanResult.Vulnerabilities == null || x.ScanResult.Vulnerabilities == 0);
                }
                else
                {
                    // Both 0 and specific counts selected
                    return x => x.ScanResult != null && 
                               (x.ScanResult.Vulnerabilities == null || 
                                x.ScanResult.Vulnerabilities == 0 ||
                                nonZeroCounts.Contains(x.ScanResult.Vulnerabilities.Value));
                }
            }
            
            // Optimize for single value
            if (vulnerabilityCounts.Count == 1)
            {
                var singleCount = vulnerabilityCounts[0];
                // A single non-zero count, such as 5, matches only Vulnerabilities == 5. Null
                // values fail the comparison.
                return x => x.ScanResult != null && 
                           x.ScanResult.Vulnerabilities == singleCount;
            }
            
            // The explicit null check guards .Value, so null counts are excluded when several
            // non-zero counts are selected.
            return x => x.ScanResult != null && 
                       x.ScanResult.Vulnerabilities != null && 
                       vulnerabilityCounts.Contains(x.ScanResult.Vulnerabilities.Value);
        }

        /// <summary>
        /// For Positive DLP filtering there are two different combinations:
        /// a) dlp IS NOT NULL AND dlp != 1 AND dlp != 2
        /// b) dlp == 1 OR dlp == 2
        /// It's more appropriate to avoid SQL's less performant ternary construction
        /// and use the given fixed form of ORs and ANDs expressions.   
        /// </summary>
        private Expression<Func<File, bool>>? GetDlpDetectionFilterExpression()
        {
            // Only apply filter if a specific value is selected (not null)
            if (DlpDetectionFilter == null)
                return null;

            // Filter for DLP not detection (no violations)
            // DLP verdicts: None = 0, FoundMatchedData = 1, Suspicious = 2
            if (DlpDetectionFilter == false)
            {
                // Show only files with no DLP (none)
                // Exclude verdictFoundMatchedData and verdictSuspicious
                return x => x.ScanResult != null
                            && x.ScanResult.DlpVerdict != null
                            && x.ScanResult.DlpVerdict != DlpInfoVerdictFoundMatchedData
                            && x.ScanResult.DlpVerdict != DlpInfoVerdictSuspicious;

            }

            // Filter for DLP detection (with violations)
            // Show files with verdictFoundMatchedData OR verdictSuspicious
            return x => x.ScanResult != null
                        && (x.ScanResult.DlpVerdict == DlpInfoVerdictFoundMatchedData
                        || x.ScanResult.DlpVerdict == DlpInfoVerdictSuspicious);
        }

        private Expression<Func<File, bool>>? GetHasVulnerabilitiesFilterExpression()
        {
            if (HasVulnerabilities == null)
                return null;

            // Files without a ScanResult fail both the true and the false filter.
            // HasVulnerabilities = false therefore does not return files that were never scanned.
            return x => x.ScanResult != null && x.ScanResult.HasVulnerability == HasVulnerabilities.Value;
        }

        private Expression<Func<File, bool>>? GetHasBlockedFileVersionsFilterExpression()
        {
            if (HasBlockedFileVersions == null)
                return null;

            // A version counts as blocked when its ScanResult shows a vulnerability or a Blocked
            // result. With false selected, files with no such version match, including files that
            // have no versions at all.
            return x => x.Versions.Any(v => v.ScanResult != null &&
                                            (v.ScanResult.HasVulnerability == true ||
                                            v.ScanResult.ResultI == ResultI.Blocked)) == HasBlockedFileVersions.Value;
        }

        private Expression<Func<File, bool>>? GetRemediationsFilterExpression()
        {
            if (RemediationsFilter == null || !RemediationsFilter.Any())
                return null;

            // There is no single-value shortcut here. Contains is used even for one value.
            var remediations = RemediationsFilter.Distinct().ToList();

            // A file matches if any one of its remediation actions has a selected type. Files with
            // no remediation actions never match.
            return x => x.ObjectRemediationActions.Any(action => remediations.Contains(action.ObjectActionType));
        }
    }
}
