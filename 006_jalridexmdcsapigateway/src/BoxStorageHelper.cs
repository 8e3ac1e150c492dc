using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Reads the Box app configuration file that the user uploads; malformed JSON throws
    /// JsonException, which the storage handlers turn into their localized failure.
    /// </summary>
    internal sealed class BoxStorageHelper : IBoxStorageHelper
    {
        public async Task<BoxConfig> DeserializeCredentialsFile(IFormFile boxCredentialsFile)
        {
            using var reader = new StreamReader(boxCredentialsFile.OpenReadStream());
            return JsonConvert.DeserializeObject<BoxConfig>(await reader.ReadToEndAsync().ConfigureAwait(false));
        }
    }
}
