/*
 * Describes a scan result's JSON body as Json.NET types and turns it into a CoreScanResultDto.
 * CoreScanResultRest is the top level, with nested classes for process, file, per-engine, archive,
 * vulnerability and data-loss sections. Deserialization fills each class by its JsonProperty
 * names. ToCoreScanResult then hands each section to its own mapper and copies DataId and
 * SessionCookie directly. IsFailed reads the same nested objects to decide whether a result counts
 * as failed, and CoreTestScan relies on it. Only CoreScanResultRest opts in to serialization; the
 * nested classes also include any public property that has no attribute.
 */
using Newtonsoft.Json;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning
{
    /// <summary>
    /// OptIn means only members marked with JsonProperty take part in Json.NET reading and writing.
    /// SessionCookie and IsFailed are therefore never filled from JSON or written to it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class CoreScanResultRest
    {
        [JsonProperty(PropertyName = "extracted_files")]
        public ExtractedFiles ExtractedFiles { get; set; }

        [JsonProperty(PropertyName = "scan_results")]
        public ScanResults ScanResults { get; set; }

        [JsonProperty(PropertyName = "file_info")]
        public FileInfo FileInfo { get; set; }

        [JsonProperty(PropertyName = "process_info")]
        public ProcessInfo ProcessInfo { get; set; }

        [JsonProperty(PropertyName = "data_id")]
        public string DataId { get; set; }

        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }

        [JsonProperty(PropertyName = "scanned_on")]
        public string ScannedOn { get; set; }

        [JsonProperty(PropertyName = "dlp_info")]
        public DlpInfo DlpInfo { get; set; }

        [JsonProperty(PropertyName = "vulnerability_info")]
        public VulnerabilityInfo VulnerabilityInfo { get; set; }

        /// <summary>
        /// Engines that took part in the scan, grouped by engine type (sent when the upload asked for
        /// engine statistics).
        /// </summary>
        [JsonProperty(PropertyName = "engines")]
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<CoreEnginesRest>> Engines { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Json.NET leaves it null; whatever is assigned afterwards is
        /// copied unchanged into the DTO.
        /// </summary>
        public string SessionCookie { get; set; }

        /// <summary>
        /// A result counts as failed when the scan_results section is missing or post-processing
        /// reports any failed action. The null-conditional chain treats a missing process_info or
        /// post_processing as no failure. Example: ScanResults present and ActionsFailed null gives
        /// false; ScanResults present and ActionsFailed non-empty gives true; ScanResults null
        /// gives true whatever else is set.
        /// </summary>
        public bool IsFailed => ScanResults is null || !string.IsNullOrEmpty(ProcessInfo?.PostProcessing?.ActionsFailed);

        /// <summary>
        /// Builds the DTO by passing each raw section to its mapper, so how a null section is
        /// treated is decided inside that mapper. Engines is the only section checked here: null
        /// gives a null CoreEngines, otherwise the mapped sequence is materialized into a list at
        /// this point. Source and ScannedOn are not carried into the DTO.
        /// </summary>
        public CoreScanResultDto ToCoreScanResult()
        {
            return new CoreScanResultDto()
            {
                DataId = DataId,
                DlpInfo = DlpInfoMapper.MapToDlpInfo(DlpInfo),
                ExtractedFiles = ExtractedFilesMapper.MapToExtractedFiles(ExtractedFiles),
                FileInfo = FileInfoMapper.MapToFileInfo(FileInfo),
                ProcessInfo = ProcessInfoMapper.MapToProcessInfo(ProcessInfo),
                ScanResults = ScanResultsMapper.MapToScanResults(ScanResults),
                VulnerabilityInfo = VulnerabilityInfoMapper.MapToVulnerabilityInfo(VulnerabilityInfo),
                SessionCookie = SessionCookie,
                CoreEngines = Engines is null ? null : CoreEngineRestMapper.MapToCoreEngines(Engines).ToList()
            };
        }
    }

    /// <summary>
    /// Processing status of one scanned item, used both for the top-level result and for each
    /// FilesInArchive entry. Its numeric and boolean fields are non-nullable, so Json.NET leaves
    /// them at 0 or false when absent but raises a serialization error on an explicit JSON null.
    /// </summary>
    public sealed class ProcessInfo
    {
        [JsonProperty(PropertyName = "post_processing")]
        public PostProcessing PostProcessing { get; set; }

        [JsonProperty(PropertyName = "progress_percentage")]
        public int ProgressPercentage { get; set; }

        [JsonProperty(PropertyName = "user_agent")]
        public string UserAgent { get; set; }

        [JsonProperty(PropertyName = "profile")]
        public string Profile { get; set; }

        [JsonProperty(PropertyName = "result")]
        public string Result { get; set; }

        [JsonProperty(PropertyName = "blocked_reason")]
        public string BlockedReason { get; set; }

        [JsonProperty(PropertyName = "file_type_skipped_scan")]
        public bool FileTypeSkippedScan { get; set; }

        [JsonProperty(PropertyName = "processing_time")]
        public double ProcessingTime { get; set; }

        [JsonProperty(PropertyName = "queue_time")]
        public double QueueTime { get; set; }
    }

    /// <summary>
    /// ActionsFailed is the field IsFailed inspects: any non-empty text here marks the whole result
    /// as failed. Actions are kept as single strings, not lists.
    /// </summary>
    public sealed class PostProcessing
    {
        [JsonProperty(PropertyName = "actions_ran")]
        public string ActionsRan { get; set; }

        [JsonProperty(PropertyName = "actions_failed")]
        public string ActionsFailed { get; set; }

        [JsonProperty(PropertyName = "converted_to")]
        public string ConvertedTo { get; set; }

        [JsonProperty(PropertyName = "copy_move_destination")]
        public string CopyMoveDestination { get; set; }

        [JsonProperty(PropertyName = "converted_destination")]
        public string ConvertedDestination { get; set; }

        [JsonProperty(PropertyName = "sanitization_details")]
        public SanitizationDetails SanitizationDetails { get; set; }
    }

    public sealed class SanitizationDetails
    {
        [JsonProperty(PropertyName = "failure_category")]
        public string FailureCategory { get; set; }

        /// <summary>
        /// Kept as a JToken so that any JSON shape (object, array or scalar) deserializes without a
        /// fixed class; readers must check the token type before using it.
        /// </summary>
        [JsonProperty(PropertyName = "details")]
        public Newtonsoft.Json.Linq.JToken Details { get; set; }
    }

    /// <summary>
    /// Shares its name with System.IO.FileInfo. Inside this namespace the local type wins, but code
    /// outside it that imports both namespaces must qualify the name.
    /// </summary>
    public sealed class FileInfo
    {
        /// <summary>
        /// A long, so sizes above the Int32 range (about 2 GB) still fit.
        /// </summary>
        [JsonProperty(PropertyName = "file_size")]
        public long FileSize { get; set; }

        [JsonProperty(PropertyName = "upload_timestamp")]
        public string UploadTimestamp { get; set; }

        [JsonProperty(PropertyName = "md5")]
        public string Md5 { get; set; }

        [JsonProperty(PropertyName = "sha1")]
        public string Sha1 { get; set; }

        [JsonProperty(PropertyName = "sha256")]
        public string Sha256 { get; set; }

        [JsonProperty(PropertyName = "file_type_category")]
        public string FileTypeCategory { get; set; }

        [JsonProperty(PropertyName = "file_type_description")]
        public string FileTypeDescription { get; set; }

        [JsonProperty(PropertyName = "file_type_extension")]
        public string FileTypeExtension { get; set; }

        [JsonProperty(PropertyName = "display_name")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "original_file_path")]
        public string OriginalFilePath { get; set; }
    }

    /// <summary>
    /// Aggregate result across engines. ScanDetails holds one EngineResult per property name under
    /// scan_details, and the totals sit beside it. TotalDetections is nullable, so a missing or
    /// null value stays distinct from 0, while TotalAvs reads as 0 when absent.
    /// </summary>
    public sealed class ScanResults
    {
        [JsonProperty(PropertyName = "scan_details")]
        public System.Collections.Generic.Dictionary<string, EngineResult> ScanDetails { get; set; }

        [JsonProperty(PropertyName = "data_id")]
        public string DataId { get; set; }

        [JsonProperty(PropertyName = "scan_all_result_i")]
        public int ScanAllResultI { get; set; }

        [JsonProperty(PropertyName = "start_time")]
        public string StartTime { get; set; }

        [JsonProperty(PropertyName = "total_time")]
        public double TotalTime { get; set; }

        [JsonProperty(PropertyName = "total_avs")]
        public int TotalAvs { get; set; }

        [JsonProperty(PropertyName = "total_detections")]
        public int? TotalDetections { get; set; }

        [JsonProperty(PropertyName = "progress_percentage")]
        public int ProgressPercentage { get; set; }

        [JsonProperty(PropertyName = "scan_all_result_a")]
        public string ScanAllResultA { get; set; }
    }

    /// <summary>
    /// Value type of ScanResults.ScanDetails. The dictionary key is not repeated inside the object,
    /// so EngId is the only identifier the entry carries itself. ScanResultI is non-nullable, so a
    /// JSON null there fails deserialization.
    /// </summary>
    public sealed class EngineResult
    {
        [JsonProperty(PropertyName = "threat_found")]
        public string ThreatFound { get; set; }

        [JsonProperty(PropertyName = "scan_result_i")]
        public int ScanResultI { get; set; }

        [JsonProperty(PropertyName = "def_time")]
        public string DefTime { get; set; }

        [JsonProperty(PropertyName = "scan_time")]
        public double ScanTime { get; set; }

        [JsonProperty(PropertyName = "wait_time")]
        public double WaitTime { get; set; }

        [JsonProperty(PropertyName = "eng_id")]
        public string EngId { get; set; }
    }

    /// <summary>
    /// FilesInArchive lists the entries that came back, while FilesExtractedCount and
    /// TotalExtractedFiles are separate counts; nothing here checks the list length against either.
    /// All counts are nullable and stay null when omitted.
    /// </summary>
    public sealed class ExtractedFiles
    {
        [JsonProperty(PropertyName = "data_id")]
        public string DataId { get; set; }

        [JsonProperty(PropertyName = "scan_result_i")]
        public int? ScanResultI { get; set; }

        [JsonProperty(PropertyName = "detected_by")]
        public int? DetectedBy { get; set; }

        [JsonProperty(PropertyName = "files_in_archive")]
        public System.Collections.Generic.List<FilesInArchive> FilesInArchive { get; set; }

        [JsonProperty(PropertyName = "files_extracted_count")]
        public int? FilesExtractedCount { get; set; }

        [JsonProperty(PropertyName = "total_extracted_files")]
        public int? TotalExtractedFiles { get; set; }
    }

    /// <summary>
    /// One archive entry. It nests its own ProcessInfo, so that class's non-nullable rules apply
    /// per entry. The result fields are nullable, but ProgressPercentage and FileSize read as 0
    /// when absent.
    /// </summary>
    public sealed class FilesInArchive
    {
        [JsonProperty(PropertyName = "display_name")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "data_id")]
        public string DataId { get; set; }

        [JsonProperty(PropertyName = "file_type")]
        public string FileType { get; set; }

        [JsonProperty(PropertyName = "file_type_description")]
        public string FileTypeDescription { get; set; }

        [JsonProperty(PropertyName = "scan_result_i")]
        public int? ScanResultI { get; set; }

        [JsonProperty(PropertyName = "scan_all_result_i")]
        public int? ScanAllResultI { get; set; }

        [JsonProperty(PropertyName = "detected_by")]
        public int? DetectedBy { get; set; }

        [JsonProperty(PropertyName = "scanned_with")]
        public int? ScannedWith { get; set; }

        [JsonProperty(PropertyName = "progress_percentage")]
        public int ProgressPercentage { get; set; }

        [JsonProperty(PropertyName = "file_size")]
        public long FileSize { get; set; }

        [JsonProperty(PropertyName = "process_info")]
        public ProcessInfo ProcessInfo { get; set; }
    }

    /// <summary>
    /// The C# property name differs from its JSON key, result, so match payloads by the
    /// JsonProperty name.
    /// </summary>
    public sealed class VulnerabilityInfo
    {
        [JsonProperty(PropertyName = "result")]
        public VulnerabilityInfoResult VulnerabilityInfoResult { get; set; }
    }

    /// <summary>
    /// Identifiers and timings are long?, so large values fit and absent ones stay null rather than
    /// 0.
    /// </summary>
    public sealed class VulnerabilityInfoResult
    {
        [JsonProperty(PropertyName = "code")]
        public long? Code { get; set; }

        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; }

        [JsonProperty(PropertyName = "method")]
        public long? Method { get; set; }

        [JsonProperty(PropertyName = "timestamp")]
        public string TimeStamp { get; set; }

        [JsonProperty(PropertyName = "timing")]
        public long? Timing { get; set; }

        [JsonProperty(PropertyName = "detected_product")]
        public DetectedProduct DetectedProduct { get; set; }
    }

    /// <summary>
    /// HasVulnerability and IsCurrent are bool?, so an absent flag stays null instead of reading as
    /// false. Signature is numeric while SigName holds text.
    /// </summary>
    public sealed class DetectedProduct
    {
        [JsonProperty(PropertyName = "has_vulnerability")]
        public bool? HasVulnerability { get; set; }

        [JsonProperty(PropertyName = "is_current")]
        public bool? IsCurrent { get; set; }

        [JsonProperty(PropertyName = "product")]
        public Product Product { get; set; }

        [JsonProperty(PropertyName = "remediation_link")]
        public string RemediationLink { get; set; }

        [JsonProperty(PropertyName = "severity")]
        public string Severity { get; set; }

        [JsonProperty(PropertyName = "sig_name")]
        public string SigName { get; set; }

        [JsonProperty(PropertyName = "signature")]
        public long? Signature { get; set; }

        [JsonProperty(PropertyName = "vendor")]
        public Vendor Vendor { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "version_data")]
        public VersionData VersionData { get; set; }

        [JsonProperty(PropertyName = "vulnerabilities")]
        public System.Collections.Generic.List<Vulnerability> Vulnerabilities { get; set; }
    }

    public sealed class Product
    {
        [JsonProperty(PropertyName = "id")]
        public long? Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    public sealed class Vendor
    {
        [JsonProperty(PropertyName = "id")]
        public long? Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    public sealed class VersionData
    {
        [JsonProperty(PropertyName = "count_behind")]
        public long? CountBehind { get; set; }

        [JsonProperty(PropertyName = "feed_id")]
        public long? FeedId { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Severity arrives both as text and as SeverityIndex; each is stored as received, and nothing
    /// here keeps the two consistent.
    /// </summary>
    public sealed class Vulnerability
    {
        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "details")]
        public VulnerabilityDetails Details { get; set; }

        [JsonProperty(PropertyName = "severity")]
        public string Severity { get; set; }

        [JsonProperty(PropertyName = "severity_index")]
        public int? SeverityIndex { get; set; }

        [JsonProperty(PropertyName = "static_id")]
        public long? StaticId { get; set; }
    }

    /// <summary>
    /// Holds two CVSS blocks side by side. Cvss uses hyphenated JSON keys and Cvss3 underscored
    /// ones, so each needs its own property mapping. The epoch fields are strings, so any numeric
    /// or date conversion is left to the reader.
    /// </summary>
    public sealed class VulnerabilityDetails
    {
        [JsonProperty(PropertyName = "cpe")]
        public string Cpe { get; set; }

        [JsonProperty(PropertyName = "cve")]
        public string Cve { get; set; }

        [JsonProperty(PropertyName = "cvss")]
        public Cvss Cvss { get; set; }

        [JsonProperty(PropertyName = "cvss_3_0")]
        public Cvss3 Cvss3 { get; set; }

        [JsonProperty(PropertyName = "cwe")]
        public string Cwe { get; set; }

        [JsonProperty(PropertyName = "last-modified-epoch")]
        public string LastModifiedEpoch { get; set; }

        [JsonProperty(PropertyName = "published-epoch")]
        public string PublishedEpoch { get; set; }

        /// <summary>
        /// Null when the key is absent; an empty JSON array gives an empty list.
        /// </summary>
        [JsonProperty(PropertyName = "references")]
        public System.Collections.Generic.List<string> References { get; set; }
    }

    /// <summary>
    /// Every value, Score included, is a string, so comparing or sorting scores requires parsing
    /// them first.
    /// </summary>
    public sealed class Cvss
    {
        [JsonProperty(PropertyName = "access-complexity")]
        public string AccessComplexity { get; set; }

        [JsonProperty(PropertyName = "access-vector")]
        public string AccessVector { get; set; }

        [JsonProperty(PropertyName = "authentication")]
        public string Authentication { get; set; }

        [JsonProperty(PropertyName = "availability-impact")]
        public string AvailabilityImpact { get; set; }

        [JsonProperty(PropertyName = "confidentiality-impact")]
        public string ConfidentialityImpact { get; set; }

        [JsonProperty(PropertyName = "generated-on-epoch")]
        public string GeneratedOnEpoch { get; set; }

        [JsonProperty(PropertyName = "integrity-impact")]
        public string IntegrityImpact { get; set; }

        [JsonProperty(PropertyName = "score")]
        public string Score { get; set; }

        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }
    }

    /// <summary>
    /// BaseScore, ExploitabilityScore and ImpactScore are strings as well and need parsing before
    /// any numeric use.
    /// </summary>
    public sealed class Cvss3
    {
        [JsonProperty(PropertyName = "attack_complexity")]
        public string AttackComplexity { get; set; }

        [JsonProperty(PropertyName = "attack_vector")]
        public string AttackVector { get; set; }

        [JsonProperty(PropertyName = "availability_impact")]
        public string AvailabilityImpact { get; set; }

        [JsonProperty(PropertyName = "base_score")]
        public string BaseScore { get; set; }

        [JsonProperty(PropertyName = "base_severity")]
        public string BaseSeverity { get; set; }

        [JsonProperty(PropertyName = "confidentiality_impact")]
        public string ConfidentialityImpact { get; set; }

        [JsonProperty(PropertyName = "exploitability_score")]
        public string ExploitabilityScore { get; set; }

        [JsonProperty(PropertyName = "impact_score")]
        public string ImpactScore { get; set; }

        [JsonProperty(PropertyName = "integrity_impact")]
        public string IntegrityImpact { get; set; }

        [JsonProperty(PropertyName = "privileges_required")]
        public string PrivilegesRequired { get; set; }

        [JsonProperty(PropertyName = "scope")]
        public string Scope { get; set; }

        [JsonProperty(PropertyName = "user_interaction")]
        public string UserInteraction { get; set; }

        [JsonProperty(PropertyName = "vector_string")]
        public string VectorString { get; set; }
    }

    public sealed class DlpInfo
    {
        /// <summary>
        /// Kept as the raw JSON object (category name to hit list); DlpInfoMapper reads it.
        /// </summary>
        [JsonProperty(PropertyName = "hits")]
        public object Hits { get; set; }

        /// <summary>
        /// Nullable, so a missing verdict stays null instead of reading as 0.
        /// </summary>
        [JsonProperty(PropertyName = "verdict")]
        public long? Verdict { get; set; }
    }

    /// <summary>
    /// Shape of one entry in DlpInfo.Hits. No property in this file is typed as it, because DlpInfo
    /// keeps the hits untyped.
    /// </summary>
    public sealed class DlpInfoHit
    {
        [JsonProperty(PropertyName = "display_name")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "hits")]
        public System.Collections.Generic.List<HitEntry> Hits { get; set; }
    }

    /// <summary>
    /// Certainty is text and CertaintyScore is a non-nullable long, so an absent score reads as 0
    /// and cannot be told apart from a real 0.
    /// </summary>
    public sealed class HitEntry
    {
        [JsonProperty(PropertyName = "after")]
        public string After { get; set; }

        [JsonProperty(PropertyName = "before")]
        public string Before { get; set; }

        [JsonProperty(PropertyName = "hit")]
        public string Hit { get; set; }

        [JsonProperty(PropertyName = "certainty")]
        public string Certainty { get; set; }

        [JsonProperty(PropertyName = "certainty_score")]
        public long CertaintyScore { get; set; }

        [JsonProperty(PropertyName = "severity")]
        public HitEntrySeverity Severity { get; set; }
    }
}
