using jalridex.optel;

namespace jalridex.mdss.optel;

/// <summary>
/// Public interface for OpenTelemetry metrics.
/// </summary>
public interface IMetricsService : IJalridexMetricsService
{
    /// <summary>
    /// Records a product metric when the product starts running.
    /// Note: Even if called multiple times, metrics are recorded only once (singleton service).
    /// This metric acts as a heartbeat to indicate product activity, and missing occurrences may trigger alerts about inactivity.
    /// </summary>
    /// <param name="serviceName">Service name.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordService(string serviceName, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records a scanned file metric upon scan completion.
    /// </summary>
    /// <param name="scanDuration">Scan duration in milliseconds.</param>
    /// <param name="processDuration">Process (scan+postscan) duration in milliseconds.</param>
    /// <param name="fileExtension">Scanned file's extension string.</param>
    /// <param name="fileSize">Scanned file size in bytes.</param>
    /// <param name="storageName">Scanned file's storage name string.</param>
    /// <param name="storageType">Scanned file's storage type string.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordScannedFile(double? scanDuration, double? processDuration, string fileExtension, double? fileSize, string storageName, string storageType, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records a threats metric at the end of a file scan or post-scan.
    /// </summary>
    /// <param name="threatName">Reported threat or vulnerability name.</param>
    /// <param name="engineName">Engine name/type of the asset type from the results.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordThreatsFound(string threatName, string engineName, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// When a user becomes active in the web or desktop apps: more accurate and real-time than using 'numberOfActiveUsers'.
    /// </summary>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void UserBecameActive(Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// When a user becomes inactive in the web or desktop apps: more accurate and real-time than using 'numberOfActiveUsers'.
    /// </summary>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void UserBecameInactive(Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records the number of currently active users.
    /// </summary>
    /// <param name="count">Actual active user count.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void SetActiveUsers(long count, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records a metric when a file is added to the scanning queue.
    /// </summary>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void FileAddedInScanningProcessQueue(Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records a metric when a file is successfully scanned by all scanners and removed from the scanning queue.
    /// The queue-in-time metric is calculated as the duration from discovery/request to final scan results.
    /// </summary>
    /// <param name="discoveryStarted">Start time when the product discovered/requested the file scan.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void FileRemovedFromScanningProcessQueue(DateTime discoveryStarted, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records a final file scan metric based on the scan result and processing action of the product.
    /// </summary>
    /// <param name="scanResult">File scan result <see cref="FileScanStatusEnum"/>: "Clean", "Not Scanned", "Infected", "Suspicious", "Failed".</param>
    /// <param name="blockingReason">File scan failed reason: "Unknown", "File Locked" / "IP Blocked" / "Device Not Licensed" / etc.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void FileScanStatus(string scanResult, string blockingReason, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records sensitive data hits found in scanned files.
    /// </summary>
    /// <param name="hits">Total number of sensitive data hits found.</param>
    /// <param name="dataType"><see cref="SensitiveDataType"/> found.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordSensitiveData(int hits, string dataType, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records discovery duration metric.
    /// </summary>
    /// <param name="discoveryStarted">Start time when the discovery was triggered.</param>
    /// <param name="scanId">Scan ID: discovery ID / execution ID.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordDiscoveryDuration(DateTime discoveryStarted, string scanId, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records scan pool metrics for capacity planning, including pool ID and scanner instance URLs.
    /// </summary>
    /// <param name="scanPoolId">Scan pool ID specified by the user in settings.</param>
    /// <param name="scanInstanceUrls">Scanner instance URLs reported by the engine.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordScanPoolsData(string scanPoolId, IEnumerable<string> scanInstanceUrls, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records the distribution of files scanned across scan pools and instances for observability.
    /// </summary>
    /// <param name="scanPoolId">Scan pool ID specified by the user in settings.</param>
    /// <param name="scanInstanceId">Scanner instance ID reported by the engine.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordScanDistribution(string scanPoolId, string scanInstanceId, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Bulk-records a list of scanner instance IDs for observability: number of remaining instances, scan pools.
    /// </summary>
    /// <param name="scanInstances">List of scanner instance IDs.</param>
    /// <param name="scanPoolId">Scan pool ID.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordScanDistributionMetrics(IList<string> scanInstances, string scanPoolId, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// Records discovery retry metric, where filtered objects are retried with SDK Discovery filtering.
    /// </summary>
    /// <param name="scanId">Scan ID: discovery ID / execution ID.</param>
    /// <param name="attributes">Additional metric attributes, dynamically appended to metrics.</param>
    void RecordDiscoveryRetry(string scanId, Dictionary<string, object?>? attributes = null);

    /// <summary>
    /// <inheritdoc cref="IJalridexMetricsService.Record(Action)"/>
    /// </summary>
    void Record(Action action);
}
