/*
 * Reads an uploaded Box credentials file asynchronously into a Box SDK BoxConfig.
 */
using Box.V2.Models;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal interface IBoxStorageHelper
    {
        Task<BoxConfig> DeserializeCredentialsFile(IFormFile boxCredentialsFile);
    }
}
