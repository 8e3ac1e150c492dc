/*
 * Decodes an optional base64 string into an in-memory form upload named credentials.json with a
 * JSON content type. It returns null when the input is null or when the decoded content exceeds
 * one megabyte.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.IO;

namespace jalridex.mdss.ocm
{
    public static class Base64ToFormFileConverter
    {
        private const long OneMegaByte = 1 * 1024 * 1024;

        public static IFormFile ConvertToFormFile(string? base64String)
        {
            if (base64String == null) { 
                return null;
            }
            // Only the text after the first comma is kept, so "prefix,abc" becomes "abc".
            if (base64String.Contains(',')) { 
                base64String = base64String.Substring(base64String.IndexOf(',') + 1); // Remove data:application/json;base64, if present
            }

            // Convert.FromBase64String throws FormatException on malformed input, and nothing here
            // catches it.
            var bytes = Convert.FromBase64String(base64String);
            // The limit of 1048576 bytes applies to the decoded bytes, not to the base64 text.
            if (bytes.Length > OneMegaByte)
            {
                return null;
            }

            var stream = new MemoryStream(bytes);
            return new FormFile(stream, 0, stream.Length, "credentials.json", "credentials.json")
            {
                Headers = new HeaderDictionary
                {
                    { "Content-Disposition", "form-data; name=\"file\"; filename=\"credentials.json\"" },
                    { "Content-Type", "application/json" }
                }
            };
        }
    }
}
