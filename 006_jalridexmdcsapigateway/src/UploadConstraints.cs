/*
 * Holds upload limits; the two file size limits add 37 percent to a raw size for encoding
 * overhead.
 */
using Microsoft.AspNetCore.Http;

namespace jalridex.mdcs.api.gateway
{
    internal static class UploadConstraints
    {
        private const long OneKiloByte = 1024;
        private const long OneMegaByte = OneKiloByte * OneKiloByte;
        private const double EncodingOverheadPercentage = 0.37;

        /// <summary>
        /// 10 MiB is 10,485,760 bytes; 37 percent of that truncates to 3,879,731, so the limit is
        /// 14,365,491 bytes.
        /// </summary>
        public const long ConfigurationFileSizeLimit = OneMegaByte * 10
            + (long)(OneMegaByte * 10 * EncodingOverheadPercentage);

        /// <summary>
        /// 5 KiB is 5,120 bytes; 37 percent truncates to 1,894, so the limit is 7,014 bytes.
        /// </summary>
        public const long OfflineLicenseFileSizeLimit = OneKiloByte * 5
            + (long)(OneKiloByte * 5 * EncodingOverheadPercentage);

        /// <summary>
        /// Unlike the file limits, this adds no encoding overhead: exactly 1,048,576 bytes.
        /// </summary>
        public const long FormFileSizeLimit = OneMegaByte;

        /// <summary>
        /// The extension is given without a leading dot.
        /// </summary>
        public const string FormFileExtension = "json";
    }
}
