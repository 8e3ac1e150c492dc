// Stands in for the OSS endpoint a presigned link is fetched from (GET /<bucket>/<key>?OSSAccessKeyId&Expires&Signature):
// a loopback HTTP server inside the process that uses the OSS SDK stand-in, started on first use on a free port. It
// serves the object's bytes from the stand-in's folder (ALIBABA_OSS_ROOT) when OssClient.OpenPresigned accepts the
// link, 403 when the signature or expiry does not hold and 404 when there is no such object, as the service does.
using System.Net;
using Stubs;

namespace Aliyun.OSS;

internal static class PresignedServer
{
    private static readonly Lazy<Uri> Base = new(() => LoopbackHttpServer.Start(string.Empty, Serve));

    internal static Uri BaseUri => Base.Value;

    private static async Task Serve(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            await using var content = OssClient.OpenPresigned(context.Request.Url!);
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = content.Length;
            await content.CopyToAsync(response.OutputStream).ConfigureAwait(false);
        }
        catch (OssException e)
        {
            response.StatusCode = e.ErrorCode == "NoSuchKey" ? (int)HttpStatusCode.NotFound : (int)HttpStatusCode.Forbidden;
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or KeyNotFoundException)
        {
            response.StatusCode = (int)HttpStatusCode.Forbidden;
        }
    }
}
