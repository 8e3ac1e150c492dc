/*
 * Collects diagnostics for a failed file download and prints them all from ToString. Web failure
 * details come from the WebException constructor. Socket details come from a later
 * SetPropertiesFromSocketException call. The server's response body is read only when first
 * printed and then cached.
 */
using System.Net;
using System.Net.Sockets;
using Streams = System.IO;

namespace jalridex.mdcs.models;

public sealed class FileDownloadException : Exception
{
    private WebExceptionStatus WebExceptionStatus { get; }
    private SocketError SocketErrorCode { get; set; }
    private int ErrorCode { get; set; }
    private WebResponse Response { get; }
    private int NativeErrorCode { get; set; }
    private string responseBody;

    public FileDownloadException(string message, Exception exception)
        : base(message, exception)
    {
    }

    /// <summary>
    /// Keeps the response and status for ToString; the other constructor leaves Response null and
    /// the status at its default value.
    /// </summary>
    public FileDownloadException(string message, WebException webException)
        : base(message, webException)
    {
        Response = webException.Response;
        WebExceptionStatus = webException.Status;
    }

    /// <summary>
    /// Copies socket error details onto this exception, overwriting the HResult and Source
    /// inherited from Exception; call it before ToString, or the socket fields print as defaults.
    /// </summary>
    public void SetPropertiesFromSocketException(SocketException socketException)
    {
        SocketErrorCode = socketException.SocketErrorCode;
        ErrorCode = socketException.ErrorCode;
        HResult = socketException.HResult;
        NativeErrorCode = socketException.NativeErrorCode;
        Source = socketException.Source;
    }

    public override string ToString()
    {
        var responseStr = responseBody ?? string.Empty;
        // The stream is read only while nothing is cached, and the text is stored because a
        // consumed response stream cannot be read again.
        var responseStream = responseBody is null ? Response?.GetResponseStream() : null;
        if (responseStream is not null)
        {
            using var sr = new Streams.StreamReader(responseStream);
            responseStr = sr.ReadToEnd();
            responseBody = responseStr;
        }

        return $"A FileDownloadException occurred\n" +
               $"Exception Message: {Message}\n" +
               $"WebExceptionStatus: {WebExceptionStatus}\n" +
               $"SocketErrorCode: {SocketErrorCode}\n" +
               $"ErrorCode: {ErrorCode}\n" +
               $"HResult: {HResult}\n" +
               $"NativeErrorCode: {NativeErrorCode}\n" +
               $"Source: {Source}\n" +
               $"Error response: {responseStr}\n" +
               $"Stack Trace: {StackTrace}";
    }
}
