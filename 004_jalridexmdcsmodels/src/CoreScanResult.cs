using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace jalridex.mdcs.models;

/// <summary>
///     Contains a file with its associated core results
/// </summary>
public sealed class CoreEngine
{
    /// <summary>
    ///     Core engine identifier
    /// </summary>
    public string EngineId { get; set; }

    /// <summary>
    ///     Core engine name
    /// </summary>
    public string EngineName { get; set; }

    /// <summary>
    ///     Core engine version
    /// </summary>
    public string EngineVersion { get; set; }

    /// <summary>
    ///     Core engine database version
    /// </summary>
    public string DbVersion { get; set; }

    /// <summary>
    ///     Core database definition update time
    /// </summary>
    public string DefinitionTime { get; set; }
}

/// <summary>
///     Core results model
/// </summary>
public sealed class CoreScanResult
{
    /// <summary>
    ///     Container for extracted files
    /// </summary>
    public ExtractedFiles ExtractedFiles { get; set; }

    /// <summary>
    ///     Scan results of a file
    /// </summary>
    public ScanResults ScanResults { get; set; }

    /// <summary>
    ///     File info results of a file
    /// </summary>
    public FileInfo FileInfo { get; set; }

    /// <summary>
    ///     Process results of a file
    /// </summary>
    public ProcessInfo ProcessInfo { get; set; }

    /// <summary>
    ///     Association id between the above objects
    /// </summary>
    public string DataId { get; set; }

    /// <summary>
    ///     DLP results of a file
    /// </summary>
    public DlpInfo DlpInfo { get; set; }

    /// <summary>
    ///     Vulnerability results of a file
    /// </summary>
    public VulnerabilityInfo VulnerabilityInfo { get; set; }

    /// <summary>
    ///     Session Cookie
    /// </summary>
    [BsonIgnore]
    public string SessionCookie { get; set; }
}

/// <summary>
///     Process info model
/// </summary>
public sealed class ProcessInfo
{
    /// <summary>
    ///     Container for post processing actions
    /// </summary>
    public PostProcessing PostProcessing { get; set; }

    /// <summary>
    ///     The progress of the scan percentage wise
    /// </summary>
    public int ProgressPercentage { get; set; }

    /// <summary>
    ///     Agent used to perform this scan
    /// </summary>
    public string UserAgent { get; set; }

    /// <summary>
    ///     Profile used to configure this scan
    /// </summary>
    public string Profile { get; set; }

    /// <summary>
    ///     The result of the file just scanned
    /// </summary>
    public string Result { get; set; }

    /// <summary>
    ///     The reason why a particular file would be deemed or recognized as untrusted (i.e. > 2)
    /// </summary>
    public string BlockedReason { get; set; }

    /// <summary>
    ///     Status of whether the scan for this file
    /// </summary>
    public bool FileTypeSkippedScan { get; set; }

    /// <summary>
    ///     The duration in milliseconds that a scan has been ran in
    /// </summary>
    public double ProcessingTime { get; set; }

    /// <summary>
    ///     Time that processing spent waiting for postprocessing to complete in milliseconds
    /// </summary>
    public double QueueTime { get; set; }
}

/// <summary>
///     Actions done by sanitization
/// </summary>
public sealed class PostProcessing
{
    /// <summary>
    ///     Actions ran
    /// </summary>
    public string ActionsRan { get; set; }

    /// <summary>
    ///     Failed action summary
    /// </summary>
    public string ActionsFailed { get; set; }

    /// <summary>
    ///     Format that a file has been converted to
    /// </summary>
    public string ConvertedTo { get; set; }

    /// <summary>
    ///     Location where CM deposits a quarantined file into
    /// </summary>
    public string CopyMoveDestination { get; set; }

    /// <summary>
    ///     Where the converted file is written to
    /// </summary>
    public string ConvertedDestination { get; set; }

    /// <summary>
    ///     The sanitization results
    /// </summary>
    public SanitizationDetails SanitizationDetails { get; set; }
}

/// <summary>
///     Details of the sanitization failure
/// </summary>
public sealed class SanitizationDetails
{
    /// <summary>
    ///     Type of failure
    /// </summary>
    public string FailureCategory { get; set; }

    /// <summary>
    ///     Description of the failure
    /// </summary>
    public string Details { get; set; }
}

/// <summary>
///     File info model
/// </summary>
public sealed class FileInfo
{
    /// <summary>
    ///     The file size (i.e. 4096)
    /// </summary>
    public long FileSize { get; set; }

    /// <summary>
    ///     Timestamp of when the scan has been prepared
    /// </summary>
    public string UploadTimestamp { get; set; }

    /// <summary>
    ///     MD5 hash of a file
    /// </summary>
    public string Md5 { get; set; }

    /// <summary>
    ///     SHA1 hash of a file
    /// </summary>
    public string Sha1 { get; set; }

    /// <summary>
    ///     SHA256 hash of a file
    /// </summary>
    public string Sha256 { get; set; }

    /// <summary>
    ///     Genegral file type category (i.e. multimedia, documents, executables, etc.)
    /// </summary>
    public string FileTypeCategory { get; set; }

    /// <summary>
    ///     Description of the file type (i.e. BROTLI, PNG files, XML document, Data file, etc.)
    /// </summary>
    public string FileTypeDescription { get; set; }

    /// <summary>
    ///     File type extension (.brotli, .png, .xml, .dat, etc.)
    /// </summary>
    public string FileTypeExtension { get; set; }

    /// <summary>
    ///     Display file name (i.e. livewebsupport.xml, chromium_component_updater_brotli, etc.)
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    ///     Original file path of the scan
    /// </summary>
    public string OriginalFilePath { get; set; }
}

/// <summary>
///     Scan information model
/// </summary>
public sealed class ScanResults
{
    /// <summary>
    ///     The AV engine scan result information
    /// </summary>
    public List<EngineResult> ScanDetails { get; set; }

    /// <summary>
    ///     A way to associate with the file_info and process_info items
    /// </summary>
    public string DataId { get; set; }

    /// <summary>
    ///     Highest threat level found in one of the scanner engines
    /// </summary>
    public int ScanAllResultI { get; set; }

    /// <summary>
    ///     Highest threat level found in one of the scanner engines
    /// </summary>
    public string ScanAllResultA { get; set; }

    /// <summary>
    ///     Timestamp (UTC) of when this file has been submitted
    /// </summary>
    public string StartTime { get; set; }

    /// <summary>
    ///     How long in milliseconds did a scan for this file take
    /// </summary>
    public double TotalTime { get; set; }

    /// <summary>
    ///     Number of AV engines used to scan this file
    /// </summary>
    public int TotalAvs { get; set; }

    /// <summary>
    ///     Scan progress result percentage wise
    /// </summary>
    public int ProgressPercentage { get; set; }
}

/// <summary>
///     Engine model for a scanned file
/// </summary>
public sealed class EngineResult
{
    /// <summary>
    ///     Name of the engine used to scan this file (i.e. McAfee, AegisLab, Bitdefender, etc)
    /// </summary>
    public string EngineName { get; set; }

    /// <summary>
    ///     A threat name for a file if any was detected (i.e. EICAR.AVIR_TEST_FILE)
    /// </summary>
    public string ThreatFound { get; set; }

    /// <summary>
    ///     Scan result integer value
    /// </summary>
    public int ScanResultI { get; set; }

    /// <summary>
    ///     Database and definition version
    /// </summary>
    public string DefTime { get; set; }

    /// <summary>
    ///     Scanning time
    /// </summary>
    public double ScanTime { get; set; }

    /// <summary>
    ///     Engine ID
    /// </summary>
    public string EngId { get; set; }

    /// <summary>
    ///     Time that scanning spent waiting for an engine to be free in milliseconds
    /// </summary>
    public double WaitTime { get; set; }
}

/// <summary>
///     Model of file container which contains 1 or more files
/// </summary>
public sealed class ExtractedFiles
{
    /// <summary>
    ///     Association ID for file lookups. Normal files will use the sha256 hash
    /// </summary>
    public string DataId { get; set; }

    /// <summary>
    ///     Threat level of the entire container file with respect to the security scanning
    /// </summary>
    public int? ScanResultI { get; set; }

    /// <summary>
    ///     the engine value
    /// </summary>
    public int? DetectedBy { get; set; }

    /// <summary>
    ///     A list of the contents of a zip file
    /// </summary>
    public IList<FilesInArchive> FilesInArchive { get; set; }

    /// <summary>
    ///     Number of files found in the container file
    /// </summary>
    public int? FilesExtractedCount { get; set; }
}

/// <summary>
///     File model for containers
/// </summary>
public sealed class FilesInArchive
{
    /// <summary>
    ///     The name found in the archive file
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    ///     Association ID for file lookups. Normal files will use the sha256 hash
    /// </summary>
    public string DataId { get; set; }

    /// <summary>
    ///     File type recognized upon scan
    /// </summary>
    public string FileType { get; set; }

    /// <summary>
    ///     Description of the file type
    /// </summary>
    public string FileTypeDescription { get; set; }

    /// <summary>
    ///     Threat level of the entire container file with respect to the security scanning
    /// </summary>
    public int? ScanResultI { get; set; }

    /// <summary>
    ///     Highest scan engine result integer found when all scan engines run
    /// </summary>
    public int? ScanAllResultI { get; set; }

    /// <summary>
    ///     The detection value
    /// </summary>
    public int? DetectedBy { get; set; }

    /// <summary>
    ///     Scanner that detected this file
    /// </summary>
    public int? ScannedWith { get; set; }

    /// <summary>
    ///     The progress of the scan percentage wise
    /// </summary>
    public int ProgressPercentage { get; set; }

    /// <summary>
    ///     Size of the file
    /// </summary>
    public long FileSize { get; set; }

    /// <summary>
    ///     The file processing progress
    /// </summary>
    public ProcessInfo ProcessInfo { get; set; }
}

/// <summary>
///     Vulnerability model
/// </summary>
public sealed class VulnerabilityInfo
{
    /// <summary>
    ///     Vulnerability information result container
    /// </summary>
    public VulnerabilityInfoResult VulnerabilityInfoResult { get; set; }
}

/// <summary>
///     Vulnerability info result model
/// </summary>
public sealed class VulnerabilityInfoResult
{
    /// <summary>
    ///     Response code returned by vulnerability lookups
    /// </summary>
    public long? Code { get; set; }

    /// <summary>
    ///     The process hash passed originally to the vulnerability scanner
    /// </summary>
    public string Hash { get; set; }

    /// <summary>
    ///     The method value
    /// </summary>
    public long? Method { get; set; }

    /// <summary>
    ///     IAPI response time
    /// </summary>
    public string TimeStamp { get; set; }

    /// <summary>
    ///     Response timing
    /// </summary>
    public long? Timing { get; set; }

    /// <summary>
    ///     Container for the product vulnerablity identified
    /// </summary>
    public DetectedProduct DetectedProduct { get; set; }
}

/// <summary>
///     Vulnerability detected product model container
/// </summary>
public sealed class DetectedProduct
{
    /// <summary>
    ///     Identifies a particular product as having a vulnerability
    /// </summary>
    public bool? HasVulnerability { get; set; }

    /// <summary>
    ///     Status of whether the product is considered to be up to date
    /// </summary>
    public bool? IsCurrent { get; set; }

    /// <summary>
    ///     Container for the product
    /// </summary>
    public Product Product { get; set; }

    /// <summary>
    ///     The link to vulnerability advisories
    /// </summary>
    public string RemediationLink { get; set; }

    /// <summary>
    ///     The higest identified vulnerability
    /// </summary>
    public string Severity { get; set; }

    /// <summary>
    ///     Builtin application
    /// </summary>
    public string SigName { get; set; }

    /// <summary>
    ///     Id of Builtin application
    /// </summary>
    public long? Signature { get; set; }

    /// <summary>
    ///     Container for the vendor
    /// </summary>
    public Vendor Vendor { get; set; }

    /// <summary>
    ///     Product version
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    ///     Container for version data
    /// </summary>
    public VersionData VersionData { get; set; }

    /// <summary>
    ///     Container for vulnerabilities container
    /// </summary>
    public IList<Vulnerability> Vulnerabilities { get; set; }
}

/// <summary>
///     Vulnerability product model
/// </summary>
public sealed class Product
{
    /// <summary>
    ///     The product id
    /// </summary>
    public long? Id { get; set; }

    /// <summary>
    ///     Name of the product
    /// </summary>
    public string Name { get; set; }
}

/// <summary>
///     Vulnerability vendor model
/// </summary>
public sealed class Vendor
{
    /// <summary>
    ///     Vendor id
    /// </summary>
    public long? Id { get; set; }

    /// <summary>
    ///     Name of the vendor
    /// </summary>
    public string Name { get; set; }
}

/// <summary>
///     Vulnerability version data model
/// </summary>
public sealed class VersionData
{
    /// <summary>
    ///     Count of version behind
    /// </summary>
    public long? CountBehind { get; set; }

    /// <summary>
    ///     Id of the feed
    /// </summary>
    public long? FeedId { get; set; }

    /// <summary>
    ///     Version
    /// </summary>
    public string Version { get; set; }
}

/// <summary>
///     Vulnerability model
/// </summary>
public sealed class Vulnerability
{
    /// <summary>
    ///     Description of the vulnerability identified
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    ///     Container for the vulnerability details
    /// </summary>
    public VulnerabilityDetails Details { get; set; }

    /// <summary>
    ///     Vulnerability severity level
    /// </summary>
    public string Severity { get; set; }

    /// <summary>
    ///     Vulnerability severity level value
    /// </summary>
    public int? SeverityIndex { get; set; }

    /// <summary>
    ///     Static ID of the vulnerability
    /// </summary>
    public long? StaticId { get; set; }
}

/// <summary>
///     Vulnerability details mode;
/// </summary>
public sealed class VulnerabilityDetails
{
    /// <summary>
    ///     Cpe transform
    /// </summary>
    public string Cpe { get; set; }

    /// <summary>
    ///     Common vulnerability exposure
    /// </summary>
    public string Cve { get; set; }

    /// <summary>
    ///     Container for the vulnerability scoring
    /// </summary>
    public Cvss Cvss { get; set; }

    /// <summary>
    ///     Common weakness enumeration
    /// </summary>
    public string Cwe { get; set; }

    /// <summary>
    ///     Last update of the vulnerability
    /// </summary>
    public string LastModifiedEpoch { get; set; }

    /// <summary>
    ///     Time of when the vulnerability was published
    /// </summary>
    public string PublishedEpoch { get; set; }

    /// <summary>
    ///     URLs to websites containing security advisories
    /// </summary>
    public List<string> References { get; set; }
}

/// <summary>
///     Vulnerability scoring model
/// </summary>
public sealed class Cvss
{
    /// <summary>
    ///     Accesscomplexity
    /// </summary>
    public string AccessComplexity { get; set; }

    /// <summary>
    ///     Access vector
    /// </summary>
    public string AccessVector { get; set; }

    /// <summary>
    ///     Authentication
    /// </summary>
    public string Authentication { get; set; }

    /// <summary>
    ///     Availability impact score
    /// </summary>
    public string AvailabilityImpact { get; set; }

    /// <summary>
    ///     Confidentiality impact score
    /// </summary>
    public string ConfidentialityImpact { get; set; }

    /// <summary>
    ///     Timestamp of when the vulnerability scan was created
    /// </summary>
    public string GeneratedOnEpoch { get; set; }

    /// <summary>
    ///     Integrity impact score
    /// </summary>
    public string IntegrityImpact { get; set; }

    /// <summary>
    ///     Score - 1 to 10
    /// </summary>
    public string Score { get; set; }

    /// <summary>
    ///     Source for vulnerability containing registry of published security advisories
    /// </summary>
    public string Source { get; set; }
}

/// <summary>
///     Overall data loss prevention (DLP) model for single or zip file containers
/// </summary>
public sealed class DlpInfo
{
    /// <summary>
    ///     Found hits and search term information
    /// </summary>
    [JsonConverter(typeof(DlpInfoConverter))]
    public object Hits { get; set; }

    /// <summary>
    ///     1 - matched, 2 - not matched
    /// </summary>
    public long? Verdict { get; set; }
}

/// <summary>
///     DLP specific hits containing the search term information and verdict
/// </summary>
[BsonDiscriminator("DlpInfoHit")]
public sealed class DlpInfoHit
{
    /// <summary>
    ///     The filename
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    ///     Identified hits container
    /// </summary>
    public List<HitEntry> Hits { get; set; }
}

/// <summary>
///     A results container for hit information
/// </summary>
public sealed class HitEntry
{
    /// <summary>
    ///     String value after the word keyword
    /// </summary>
    public string After { get; set; }

    /// <summary>
    ///     String value before the word keyword
    /// </summary>
    public string Before { get; set; }

    /// <summary>
    ///     String value of the keyword identified by the matching algorithm
    /// </summary>
    public string Hit { get; set; }

    /// <summary>
    ///     Indicates the level of certainty of the hit match
    /// </summary>
    public string Certainty { get; set; }

    /// <summary>
    ///     Score of the level of certainty of a hit match
    /// </summary>
    public long CertaintyScore { get; set; }

    /// <summary>
    ///     The severity of the keyword identified
    /// </summary>
    public HitEntrySeverity Severity { get; set; }
}
