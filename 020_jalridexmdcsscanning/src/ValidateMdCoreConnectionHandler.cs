/*
 * Checks that an MdCore URL is reachable and answers as MdCore by sending GET {MdCoreUrl}/version
 * and inspecting the JSON body. A reply that is not JSON, or that lacks the expected fields,
 * yields a not-from-MdCore failure. Exceptions are searched for certificate and TLS error text by
 * TryMapTlsExceptionToErrorCode and mapped through TlsErrorMap to specific keys. Any other
 * exception is reported as an unreachable instance.
 */
using MediatR;
using Serilog;
using jalridex.mdcs.common;
using Microsoft.Extensions.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Http;

namespace jalridex.mdcs.scanning;

public sealed class ValidateMdCoreConnectionHandler : IRequestHandler<ValidateMdCoreConnectionRequest, ValidateMdCoreConnectionResponse>
{
    /// <summary>
    /// Case-insensitive lookup from the codes returned by TryMapTlsExceptionToErrorCode to the
    /// ResponseKey and message sent back; a new code added there needs an entry here, or Handle
    /// falls back to its generic key.
    /// </summary>
    private static readonly Dictionary<string, (string Key, string Message)> TlsErrorMap =
    new(StringComparer.OrdinalIgnoreCase)
    {
        ["CERT_NAME_MISMATCH"] = ("REST_API_MSG_CERT_NAME_MISMATCH", "The certificate name does not match the requested host."),
        ["CERT_INCOMPLETE_CHAIN"] = ("REST_API_MSG_CERT_INCOMPLETE_CHAIN", "The certificate chain is incomplete. A required intermediate certificate is missing."),
        ["CERT_UNKNOWN_CA"] = ("REST_API_MSG_CERT_UNKNOWN_CA", "The certificate was issued by an unknown or untrusted Certificate Authority (CA)."),
        ["CERT_REVOKED"] = ("REST_API_MSG_CERT_REVOKED", "The certificate has been revoked by the issuing Certificate Authority."),
        ["CERT_TIME_INVALID"] = ("REST_API_MSG_CERT_TIME_INVALID", "The certificate is either expired or not yet valid."),
        ["CERT_SELF_SIGNED"] = ("REST_API_MSG_CERT_SELF_SIGNED", "The certificate is self-signed and not trusted.")
    };
    /// <summary>
    /// The only state kept; a fresh client is created from it on each call.
    /// </summary>
    private readonly IHttpClientFactory _restClientFactory;

    public ValidateMdCoreConnectionHandler(IHttpClientFactory restClientFactory)
    {
        _restClientFactory = restClientFactory;
    }

    public async Task<ValidateMdCoreConnectionResponse> Handle(ValidateMdCoreConnectionRequest request, CancellationToken cancellationToken)
    {
        // Thrown before the try, so a token already cancelled on entry escapes Handle; later
        // cancellation is caught and reported like any other failure.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            string url = Flurl.Url.Combine(request.MdCoreUrl, "version");

            using (RestRequest restRequest = new(HttpMethod.Get, url))
            {
                HttpClient httpClient = _restClientFactory.CreateClient(HttpClientName.BasicClient);
                httpClient.Timeout = TimeSpan.FromSeconds(30);

                using (HttpResponseMessage responseMessage = await httpClient.SendAsync(restRequest, cancellationToken))
                {
                    string responseString = await responseMessage.Content.ReadAsStringAsync(cancellationToken);

                    // A body that passes this check leaves both using blocks and reaches the
                    // Success return at the end of Handle.
                    if (!IsVersionResponseReceivedFromMdCore(responseMessage, responseString))
                    {
                        Log.Error($"Validate connection response is not received from MetaDefender Core. \nHTTP Code: {responseMessage.StatusCode} \nMessage: {responseString}");

                        return new ValidateMdCoreConnectionResponse
                        {
                            Result = ValidateMdCoreConnectionResponse.ResultType.Failure,
                            ResponseKey = "REST_API_MSG_RESPONSE_NOT_FROM_MD_CORE",
                            ResponseMessage = "Failed to communicate with MetaDefender Core/Cloud/Distributed Cluster. The response received is not from MetaDefender Core/Cloud/Distributed Cluster. Please check your connection, proxy or anything else that can block the communication",
                            Exception = new FailedToValidateCoreConnectionException($"Validate connection response is not received from MetaDefender Core. \nHTTP Code: {responseMessage.StatusCode} \nMessage: {responseString}")
                        };
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The TLS mapping is tried first for every exception, so a certificate failure reports
            // its own key instead of unreachable.
            var code = TryMapTlsExceptionToErrorCode(ex);
            if (code is not null)
            {
                Log.Error(ex, "TLS/Certificate validation failed: {Code}", code);
                // Falls back to a generic key when the code has no map entry.
                var (key, message) = TlsErrorMap.TryGetValue(code, out var v) ? v : ("REST_API_MSG_AN_ERROR_OCCURRED", "An error occurred");
                return new ValidateMdCoreConnectionResponse
                {
                    Result = ValidateMdCoreConnectionResponse.ResultType.Failure,
                    ResponseKey = key,
                    ResponseMessage = message,
                    Exception = ex
                };
            }

            Log.Error(ex, "Failed to connect to MetaDefender Core instance");

            return new ValidateMdCoreConnectionResponse
            {
                Result = ValidateMdCoreConnectionResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_UNREACHABLE",
                ResponseMessage = "Scan instance is unreachable",
                Exception = ex
            };
        }

        return new ValidateMdCoreConnectionResponse
        {
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Result = ValidateMdCoreConnectionResponse.ResultType.Success
        };
    }
    
      /// <summary>
      /// Flattens the exception chain into one text, with a type name and message for each level,
      /// so a certificate error wrapped in outer exceptions is still found. The checks run in a
      /// fixed order and the first hit wins: a text containing both PartialChain and UntrustedRoot
      /// gives CERT_INCOMPLETE_CHAIN. Returns null when no needle matches.
      /// </summary>
      private static string? TryMapTlsExceptionToErrorCode(Exception ex)
    {
        var sb = new System.Text.StringBuilder();
        for (Exception? e = ex; e is not null; e = e.InnerException)
        {
            sb.AppendLine(e.GetType().FullName);
            sb.AppendLine(e.Message);
        }

        var msg = sb.ToString();

        if (HasSslError(msg, "RemoteCertificateNameMismatch", "CERT_E_CN_NO_MATCH", "hostname mismatch"))
            return "CERT_NAME_MISMATCH";

        if (HasSslError(msg, "PartialChain", "CERT_E_CHAINING"))
            return "CERT_INCOMPLETE_CHAIN";

        if (HasSslError(msg, "UntrustedRoot", "SEC_E_UNTRUSTED_ROOT", "CERT_E_UNTRUSTEDROOT",
                            "certificate chain was issued by an authority that is not trusted"))
            return "CERT_UNKNOWN_CA";

        if (HasSslError(msg, "Revoked", "CERT_E_REVOKED", "SEC_E_REVOKED"))
            return "CERT_REVOKED";

        if (HasSslError(msg, "NotTimeValid", "SEC_E_CERT_EXPIRED", "CERT_E_EXPIRED", "expired", "not yet valid"))
            return "CERT_TIME_INVALID";

        if (HasSslError(msg, "self signed", "self-signed"))
            return "CERT_SELF_SIGNED";

        return null;
    }

    /// <summary>
    /// True if any needle occurs anywhere in the text, ignoring case; for example "Self-Signed"
    /// matches the "self-signed" needle.
    /// </summary>
    private static bool HasSslError(string fullExceptionMessage, params string[] needles)
        => needles.Any(n => fullExceptionMessage.Contains(n, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Turns a JSON parse failure into false, so non-JSON replies such as an HTML proxy page are
    /// rejected without throwing.
    /// </summary>
    private static bool IsValidJson(string strInput)
    {
        // Parsed with System.Text.Json: JsonParser's string overload reads through Json.NET, which cannot fill a JsonElement.
        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(strInput);
            return document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Undefined;
        }
        catch (System.Text.Json.JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Accepts a JSON body with err on a non-2xx status, or with both version and product_id on a
    /// 2xx status; anything else counts as not from MdCore.
    /// </summary>
    private static bool IsVersionResponseReceivedFromMdCore(HttpResponseMessage responseMessage, string responseString)
    {
        if (IsValidJson(responseString))
        {
            if (!responseMessage.IsSuccessStatusCode)
            {
                return IsFailedVersionResponseReceivedFromMdCore(responseString);
            }
            else
            {
                return IsSuccessfulVersionResponseReceivedFromMdCore(responseString);
            }
        }

        return false;
    }

    private static bool IsFailedVersionResponseReceivedFromMdCore(string jsonResponse)
    {
        return (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("err", jsonResponse) is not null);
    }

    private static bool IsSuccessfulVersionResponseReceivedFromMdCore(string jsonResponse)
    {
        return (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("version", jsonResponse) is not null) &&
                (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("product_id", jsonResponse) is not null);
    }
}
