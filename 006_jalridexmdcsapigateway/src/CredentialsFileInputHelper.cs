/*
 * Reads an uploaded credentials file as text and returns an empty string when no file is given.
 */
namespace jalridex.mdcs.api.gateway;

using Microsoft.AspNetCore.Http;

using System;
using System.IO;
using System.Threading.Tasks;

internal sealed class CredentialsFileInputHelper : ICredentialsFileInputHelper
{
    public async Task<string> GetFileContent(IFormFile file)
    {
        if (file == null)
        {
            return string.Empty;
        }

        // Disposing the reader after reading also closes the upload stream it wraps.
        using var sr = new StreamReader(file.OpenReadStream());
        var credentialsFileContentAsString = await sr.ReadToEndAsync().ConfigureAwait(false);

        return credentialsFileContentAsString;
    }
}
