using System.Net;
using System.Net.Sockets;
using jalridex.mdcs.models;

namespace jalridex.mdcs.file.operations;

/// <summary>
/// Turns a failed web request into a FileDownloadException that keeps the status, the server's
/// response and, when a socket failed underneath, the socket's error codes.
/// </summary>
internal sealed class WebExceptionHandler
{
    private readonly WebException _webException;

    internal WebExceptionHandler(WebException webException)
    {
        _webException = webException ?? throw new ArgumentNullException(nameof(webException));
    }

    internal FileDownloadException CreateFileDownloadException()
    {
        var fileDownloadException = new FileDownloadException($"Web request failed with status {_webException.Status}: {_webException.Message}", _webException);
        if (_webException.InnerException is SocketException socketException)
            fileDownloadException.SetPropertiesFromSocketException(socketException);

        return fileDownloadException;
    }
}
