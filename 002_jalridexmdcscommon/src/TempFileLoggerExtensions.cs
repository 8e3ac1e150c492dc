/*
 * Logs an Information line for a created temporary file only when
 * CommonEnvironmentVariable.LogCreationOfTempFiles is true; a missing destination is logged as
 * N/A.
 */
using Serilog;

namespace jalridex.mdcs.common;

public static class TempFileLoggerExtensions
{
    public static void TempFileCreated(this ILogger logger, string filePath, long fileSize, bool isRemovable,
        string reason, string? destinationPath = null)
    {
        if (!CommonEnvironmentVariable.LogCreationOfTempFiles)
            return;

        logger.Information(
            "Local temporary file created. Path: {Path}. Size: {Size}. Reason: {Reason}. AutoDelete: {AutoDelete}. Destination: {Destination}",
            filePath, fileSize, reason, isRemovable, destinationPath ?? "N/A");
    }
}
