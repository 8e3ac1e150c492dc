namespace jalridex.mdcs.scanning;

/// <summary>
/// The scan server's answer to a file upload or a cancel: the data id of the scan, the node that
/// holds it, or an error (read by <see cref="ScanInstanceRequestResultConverter"/>).
/// </summary>
[Serializable]
public sealed class ScanInstanceRequestResult
{
    public string? DataId { get; set; }
    public string? RestIp { get; set; }
    public string? Error { get; set; }
    public string? Code { get; set; }

    public bool HasError => !string.IsNullOrEmpty(Error);
}
