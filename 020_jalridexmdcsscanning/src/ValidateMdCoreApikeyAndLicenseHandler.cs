/*
 * Checks that an MdCore URL answers with a license document for the given API key and that the
 * license still has days left. Handle sends GET {MdCoreUrl}/admin/license with the key in an
 * apikey header, then passes the reply through IsResponseReceivedFromMdCore so that a proxy page
 * or other unexpected body is reported apart from a real rejection. A matching success body goes
 * to ValidateMdCoreLicense, a matching error body goes to ParseFailedErrorCode, and any exception
 * becomes an unreachable-instance failure.
 */
using System.Net;
using MediatR;
using jalridex.mdcs.common;
using Microsoft.Extensions.Http;
using Serilog;

namespace jalridex.mdcs.scanning;

/// <summary>
/// Keeps no per-call state beyond the injected factory; each call creates its own request and
/// client.
/// </summary>
public sealed class ValidateMdCoreApikeyAndLicenseHandler(IHttpClientFactory restClientFactory) : IRequestHandler<ValidateMdCoreApikeyAndLicenseRequest, ValidateMdCoreApikeyAndLicenseResponse>
    {
        private readonly IHttpClientFactory _restClientFactory = restClientFactory;

        public async System.Threading.Tasks.Task<ValidateMdCoreApikeyAndLicenseResponse> Handle(ValidateMdCoreApikeyAndLicenseRequest request, System.Threading.CancellationToken cancellationToken)
        {
            // Checked before the try, so a token already cancelled on entry throws out of Handle
            // instead of becoming a failure response; cancellation seen later inside the try is
            // caught below like any other exception.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Flurl.Url.Combine joins the parts with single slashes, so a MdCoreUrl with or
                // without a trailing slash yields the same .../admin/license address.
                string url = Flurl.Url.Combine(request.MdCoreUrl, "admin", "license");

                using (RestRequest restRequest = new(HttpMethod.Get, url))
                {
                    restRequest.AddHeader("apikey", request.ApiKey);

                    HttpClient httpClient = _restClientFactory.CreateClient(HttpClientName.BasicClient);
                    // Set on the client returned by the factory before the send; a reply slower
                    // than 30 seconds throws, and the catch reports it as unreachable.
                    httpClient.Timeout = TimeSpan.FromSeconds(30);
                    
                    using (HttpResponseMessage responseMessage = await httpClient.SendAsync(restRequest, cancellationToken))
                    {
                        // The body is read for every status because both the origin check and the
                        // error log need it.
                        string responseString = await responseMessage.Content.ReadAsStringAsync(cancellationToken);

                        // The origin check runs before the status check, so an error status whose
                        // body lacks an err field is reported as not-from-MdCore rather than as an
                        // invalid key.
                        if (!IsResponseReceivedFromMdCore(responseMessage, responseString))
                        {
                            Log.Error($"Validate API Key Response is not received from MetaDefender Core. \nHTTP Code: {responseMessage.StatusCode} \nMessage: {responseString}");

                            return new ValidateMdCoreApikeyAndLicenseResponse
                            {
                                Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Failure,
                                ResponseKey = "REST_API_MSG_RESPONSE_NOT_FROM_MD_CORE",
                                ResponseMessage = "Failed to communicate with MetaDefender Core/Cloud/Distributed Cluster. The response received is not from MetaDefender Core/Cloud/Distributed Cluster. Please check your connection, proxy or anything else that can block the communication",
                                Exception = new FailedToValidateApiKeyException($"Validate API Key Response is not received from MetaDefender Core. \nHTTP Code: {responseMessage.StatusCode} \nMessage: {responseString}")
                            };
                        }

                        if (responseMessage.IsSuccessStatusCode)
                        {
                            return ValidateMdCoreLicense(responseString);
                        }
                        else
                        {
                            Log.Error($"Failed to validate the MetaDefender Core API Key\nHTTP Code: {responseMessage.StatusCode} \nMessage: {responseString}");
                            // Reached only when the body is JSON with an err field and the status
                            // is not 2xx.
                            return ParseFailedErrorCode(responseMessage.StatusCode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Network failures, timeouts, cancellation inside the try and any throw from
                // license parsing all end here and share the same unreachable key.
                Log.Error(ex, "Exception occurred when validating the MetaDefender Core Apikey");

                return new ValidateMdCoreApikeyAndLicenseResponse
                {
                    Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_UNREACHABLE",
                    ResponseMessage = "Scan instance is unreachable",
                    Exception = ex
                };
            }
        }

        /// <summary>
        /// Reads days_left from the license JSON. A missing key is its own failure, and a value of
        /// 0 or less means expired: days_left 12 gives Success, while 0 or -3 gives the expired
        /// key. A value that GetValue&lt;int&gt; cannot read throws, and Handle's catch reports it
        /// as unreachable.
        /// </summary>
        private static ValidateMdCoreApikeyAndLicenseResponse ValidateMdCoreLicense(string licenseInfo)
        {
            var daysLeft = JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("days_left", licenseInfo);
            if (daysLeft is null)
            {
                Log.Error("MetaDefender Core license does not contain 'days_left' key. License content: \n" + licenseInfo);

                return new ValidateMdCoreApikeyAndLicenseResponse
                {
                    Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_MDCORE_FAILED_TO_VALIDATE_LICENSE",
                    ResponseMessage = "An error occured when trying to validate the license for MetaDefender Core/Cloud/Distributed Cluster",
                    Exception = new FailedToValidateApiKeyException("MetaDefender Core license does not contain 'days_left' key. License content: \n" + licenseInfo)
                };
            }
            if (daysLeft.GetValue<int>() <= 0)
            {
                return new ValidateMdCoreApikeyAndLicenseResponse
                {
                    Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_MDCORE_LICENSE_EXPIRED",
                    ResponseMessage = "The license for MetaDefender Core/Cloud/Distributed Cluster has expired. Please contact JALRIDEX for a new one",
                    Exception = new FailedToValidateApiKeyException("The license for MetaDefender Core has expired. Please contact JALRIDEX for a new one")
                };
            }

            return new ValidateMdCoreApikeyAndLicenseResponse
            {
                Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Success
            };
        }

        /// <summary>
        /// A body counts as coming from MdCore only if it is JSON and has the fields expected for
        /// its status: err for a non-2xx status, and deployment, expiration, product_id and
        /// product_name for a 2xx one. Plain text or HTML fails the JSON parse and returns false.
        /// </summary>
        private static bool IsResponseReceivedFromMdCore(HttpResponseMessage responseMessage, string responseString)
        {
            if (IsValidJson(responseString))
            {
                if (!responseMessage.IsSuccessStatusCode)
                {
                    return IsFailedLicenseResponseReceivedFromMdCore(responseString);
                }
                else
                {
                    return IsSuccessfulLicenseResponseReceivedFromMdCore(responseString);
                }
            }

            return false;
        }

        /// <summary>
        /// All four fields must be found; one missing field makes a 2xx body count as foreign.
        /// </summary>
        private static bool IsSuccessfulLicenseResponseReceivedFromMdCore(string jsonResponse)
        {
            return (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("deployment", jsonResponse) is not null) &&
                   (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("expiration", jsonResponse) is not null) &&
                   (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("product_id", jsonResponse) is not null) &&
                   (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("product_name", jsonResponse) is not null);
        }

        private static bool IsFailedLicenseResponseReceivedFromMdCore(string jsonResponse)
        {
            return (JsonParser<System.Text.Json.Nodes.JsonNode>.FindToken("err", jsonResponse) is not null);
        }

        /// <summary>
        /// Only 403 and 405 get specific keys; any other non-2xx status, such as 401 or 500, gets
        /// the generic validation failure.
        /// </summary>
        private static ValidateMdCoreApikeyAndLicenseResponse ParseFailedErrorCode(HttpStatusCode statusCode)
        {
            return statusCode switch
            {
                HttpStatusCode.Forbidden => new ValidateMdCoreApikeyAndLicenseResponse
                {
                    Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_INVALID_API_KEY",
                    ResponseMessage = "Invalid API Key for the Scan Instance",
                    Exception = new FailedToValidateApiKeyException("Invalid API Key for the Scan Instance")
                },
                HttpStatusCode.MethodNotAllowed => new ValidateMdCoreApikeyAndLicenseResponse
                {
                    Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_MDCORE_USER_MISSING_ADMIN_PRIVILEGES",
                    ResponseMessage = "Invalid privileges. Please provide admin privileges to the user that owns the apikey",
                    Exception = new FailedToValidateApiKeyException("Invalid privileges. Please provide admin privileges to the user that owns the apikey")
                },
                _ => new ValidateMdCoreApikeyAndLicenseResponse
                {
                    Result = ValidateMdCoreApikeyAndLicenseResponse.ResultType.Failure,
                    ResponseKey = "REST_API_MSG_SCAN_INSTANCE_FAILED_TO_VALIDATE_API_KEY",
                    ResponseMessage = "An error occured when trying to validate the API Key for the Scan Instance",
                    Exception = new FailedToValidateApiKeyException("An error occured when trying to validate the API Key for the Scan Instance")
                }
            };
        }

        /// <summary>
        /// Returns false instead of throwing for text that is not JSON, so the origin checks can
        /// reject it without reaching Handle's catch.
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
    }

/// <summary>
/// Carries the Result, ResponseKey, ResponseMessage and Exception set above and adds no members of
/// its own.
/// </summary>
public sealed class ValidateMdCoreApikeyAndLicenseResponse : HandlerResponse;
