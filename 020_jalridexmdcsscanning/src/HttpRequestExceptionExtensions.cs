/*
 * Classifies an HttpRequestException raised while starting a scan and wraps it in a failed
 * InitiateScanCommandResponse. Known network errors become FailedToInitiateScanException and all
 * others ScanFailedException. Both carry the same message with the scan context and keep the
 * original exception as inner exception.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

public static class HttpRequestExceptionExtensions
{
    private const string InitiateScanLog = $"{nameof(InitiateScanCommandHandler)}:";

    public static InitiateScanCommandResponse HandleFailedToInitiateScanException(this HttpRequestException ex, ScanRequest scanRequest)
    {
        var scanFailedMessage = $"{InitiateScanLog} Scan request for file failed - An error has occurred. \n{ScanInstanceErrorHelper.FormatScanContext(null, scanRequest)}";
        var scanRequestException = ex.IsKnownNetworkError()
            ? new FailedToInitiateScanException(scanFailedMessage, ex)
            : (Exception)new ScanFailedException(scanFailedMessage, ex);
        return new InitiateScanCommandResponse(){Result = HandlerResponse.ResultType.Failed, Exception = scanRequestException};
    }

    /// <summary>
    /// These socket codes count as network errors, and only when the request failed with a
    /// connection error.
    /// </summary>
    private static readonly SocketError[] KnownSocketErrors = [
        SocketError.TimedOut,
        SocketError.HostNotFound,
        SocketError.HostUnreachable,
        SocketError.HostDown,
        SocketError.ConnectionRefused,
        SocketError.Shutdown,
        SocketError.NetworkUnreachable,
        SocketError.NetworkDown];

    /// <summary>
    /// A response that ended early always counts. Otherwise it must be a ConnectionError wrapping a
    /// SocketException with a listed code. Example: ConnectionError with inner ConnectionRefused
    /// gives true; the same error with AccessDenied, or a SecureConnectionError, gives false.
    /// </summary>
    public static bool IsKnownNetworkError(this HttpRequestException ex)
    {
        if (ex.HttpRequestError == HttpRequestError.ResponseEnded)
        {
            return true;
        }

        if (ex.HttpRequestError != HttpRequestError.ConnectionError) return false;

        return ex.InnerException is SocketException socketException && KnownSocketErrors.Contains(socketException.SocketErrorCode);
    }
}
