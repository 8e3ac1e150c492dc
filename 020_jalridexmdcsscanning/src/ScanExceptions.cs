namespace jalridex.mdcs.scanning;

/// <summary>
/// A failure on the scan server's side (unreachable, upload refused, results not retrievable). Callers
/// treat it as the server being unavailable rather than as a failure of the object.
/// </summary>
public class CoreScanException : Exception
{
    public CoreScanException(string message) : base(message)
    {
    }

    public CoreScanException(string message, Exception? innerException) : base(message, innerException)
    {
    }
}

public sealed class FailedToInitiateScanException : CoreScanException
{
    public FailedToInitiateScanException(string message) : base(message)
    {
    }

    public FailedToInitiateScanException(string message, Exception? innerException) : base(message, innerException)
    {
    }
}

public sealed class FailedToRetrieveScanResultsException : CoreScanException
{
    public FailedToRetrieveScanResultsException(string message) : base(message)
    {
    }

    public FailedToRetrieveScanResultsException(string message, Exception? innerException) : base(message, innerException)
    {
    }
}

/// <summary>
/// A scan that failed for a reason other than the server being unavailable.
/// </summary>
public sealed class ScanFailedException : Exception
{
    public ScanFailedException(string message) : base(message)
    {
    }

    public ScanFailedException(string message, Exception? innerException) : base(message, innerException)
    {
    }
}

public sealed class MetaDefenderCoreRuleException(string message) : Exception(message);

public sealed class MetadefenderCoreApiKeyMissingException(string message) : Exception(message);
