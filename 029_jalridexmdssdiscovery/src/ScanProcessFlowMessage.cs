/*
 * Two process flows, with scanning (0) or without (1).
 */
namespace jalridex.mdss.discovery;

public enum ScanProcessFlowMessage
{
    WithScanning = 0,
    WithoutScanning = 1,
}
