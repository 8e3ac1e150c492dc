/*
 * Defines the exception types for scan-instance failures, each built from a message alone.
 * FailedToRetrieveLoadStatusException derives from CoreScanException instead of Exception, and the
 * load-status query stores it on a failed response rather than throwing it.
 * FailedToUnwrapFileException alone is not sealed.
 */
using System;

namespace jalridex.mdcs.scanning;

internal sealed class FailedToRetrieveCoreEngines(string message) : Exception(message)
{

}

public sealed class FailedToRetrieveLoadStatusException(string message) : CoreScanException(message)
{
}

public class FailedToUnwrapFileException(string message) : Exception(message)
{
}

public sealed class FailedToValidateApiKeyException(string message) : Exception(message)
{
}

public sealed class FailedToValidateCoreConnectionException(string message) : Exception(message)
{
}

public sealed class InitializationResultException(string message) : Exception(message)
{
}

public sealed class MaxFileSizeExceededException(string message) : Exception(message)
{
}

public sealed class NotScannedException(string message) : Exception(message)
{
}

internal sealed class ScanInstanceApiKeyMissingException(string message) : Exception(message)
{
}
