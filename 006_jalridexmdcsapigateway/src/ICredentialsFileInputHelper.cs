/*
 * Defines a helper that reads an uploaded IFormFile and returns its content as a string.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface ICredentialsFileInputHelper
    {
        Task<string> GetFileContent(IFormFile file);
    }
}
