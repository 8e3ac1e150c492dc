// Stands in for Box's API host where a file's content is fetched (GET files/{id}/content with the user's bearer
// token): a loopback HTTP server inside the process that uses the SDK stand-in, started on first use on a free
// port. It serves the file's bytes from the stand-in's folder (BOX_STUB_ROOT) to a token the stand-in issued
// for the file's owner, as the API does; other requests get the API's 401 or 404.
using System.Net;
using Box.V2.Exceptions;
using Box.V2.JWTAuth;
using Stubs;

namespace Box.V2;

internal static class DownloadServer
{
    private static readonly Lazy<Uri> Files = new(() => LoopbackHttpServer.Start("files/", Serve));

    internal static Uri FilesEndpointUri => Files.Value;

    private static async Task Serve(HttpListenerContext context)
    {
        var response = context.Response;
        var authorization = context.Request.Headers["Authorization"] ?? string.Empty;
        var claims = BoxJWTAuth.Claims(authorization.StartsWith("Bearer ", StringComparison.Ordinal) ? authorization["Bearer ".Length..] : null);
        if (claims.Length != 3)
        {
            response.StatusCode = (int)HttpStatusCode.Unauthorized;
            return;
        }

        try
        {
            if (context.Request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries) is not ["files", var id, "content"])
            {
                throw BoxStore.NotFound("route", context.Request.Url.AbsolutePath);
            }

            await using var content = new BoxStore(claims[0], claims[1]).Download(id);
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = content.Length;
            await content.CopyToAsync(response.OutputStream).ConfigureAwait(false);
        }
        catch (BoxException e)
        {
            response.StatusCode = (int)e.StatusCode;
        }
    }
}
