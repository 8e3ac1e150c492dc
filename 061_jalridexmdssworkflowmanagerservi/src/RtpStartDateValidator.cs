namespace jalridex.mdss.workflowmanager.service;
using jalridex.mdss.core.infrastructure;

/// <summary>
/// Validates and normalizes the start date for Real-Time Protection scans.
/// </summary>
internal static class RtpStartDateValidator
{
    /// <summary>
    /// Ensures the RTP start date is valid: normalizes kind to UTC, rejects future dates and dates before 1970-01-01.
    /// </summary>
    internal static (string ResponseMessage, string ResponseKey)? ValidateAndNormalizeStartDate(ScanConfigDto scanConfigDto)
    {
        // Does nothing and returns null when there is no real-time config or no start date.
        if (scanConfigDto.RealTimeScanConfig?.StartDate is DateTime startDate)
        {
            // Make sure that the DateTime is in UTC before we examine it
            DateTime utcDate = startDate.Kind switch
            {
                DateTimeKind.Utc => startDate,
                DateTimeKind.Unspecified => DateTime.SpecifyKind(startDate, DateTimeKind.Utc),
                DateTimeKind.Local => startDate.ToUniversalTime(),
                _ => throw new ArgumentOutOfRangeException(nameof(scanConfigDto), startDate.Kind, "Unexpected DateTimeKind")
            };

            // Compared with the current time when called, so a date a moment ahead is rejected.
            if (utcDate > DateTime.UtcNow)
            {
                return ("The start date cannot be in the future.", "REST_API_MSG_START_DATE_CANNOT_BE_IN_THE_FUTURE");
            }

            // Dates before 1970-01-01 UTC are rejected.
            if (utcDate < DateTime.UnixEpoch)
            {
                return ("The start date cannot be before January 1, 1970.", "REST_API_MSG_START_DATE_CANNOT_BE_BEFORE_EPOCH");
            }

            // The normalized UTC date is written back into the DTO only when it passes both
            // checks; on rejection the DTO keeps its original date.
            scanConfigDto.RealTimeScanConfig!.StartDate = utcDate;
        }

        // Null means the date is valid or absent; otherwise the message and key to return.
        return null;
    }
}
