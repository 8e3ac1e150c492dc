namespace jalridex.mdcs.models;

/// <summary>
/// Scan kinds; RealTime shares its value with NewFiles, so the two names are interchangeable.
/// </summary>
public enum ScanType
{
    Instant,
    Scheduled,
    NewFiles,
    ProcessFile,
    RealTime = NewFiles
}
