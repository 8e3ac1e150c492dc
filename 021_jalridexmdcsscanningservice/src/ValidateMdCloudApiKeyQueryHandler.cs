/*
 * Checks a cloud API key by sending a GET to the "apikey" path under the given URL, with the key
 * in an "apikey" header, then reading the paid_user field of the JSON reply. Only an HTTP success
 * whose body has paid_user equal to 1 yields Success. A 401 and an unpaid key yield Warnings,
 * while other HTTP failures, a null body and any thrown exception yield Error responses. Failures
 * are logged through Serilog before the response is built.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Flurl;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.scanning.service;

public sealed class ValidateMdCloudApiKeyQueryResponse : HandlerResponse;

public sealed class ValidateMdCloudApiKeyQueryRequest :
	IRequest<ValidateMdCloudApiKeyQueryResponse>
{
	public required string ApiKey { get; init; }

	public required string Url { get; init; }
}

public sealed class ValidateMdCloudApiKeyQueryHandler :
	IRequestHandler<ValidateMdCloudApiKeyQueryRequest, ValidateMdCloudApiKeyQueryResponse>
{
	private readonly IHttpClientFactory restClientFactory;

	public ValidateMdCloudApiKeyQueryHandler(IHttpClientFactory restClientFactory)
	{
		this.restClientFactory = restClientFactory;
	}

	public async Task<ValidateMdCloudApiKeyQueryResponse> Handle(
		ValidateMdCloudApiKeyQueryRequest request,
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		try
		{
			var apikey = Url.Combine(request.Url, "apikey");
			using var restRequest = new RestRequest(HttpMethod.Get, new Uri(apikey));
			restRequest.AddHeader("apikey", request.ApiKey);

			var httpClient = restClientFactory.CreateClient(HttpClientName.BasicClient);
			// A request that runs longer than 50 seconds throws, and the catch below turns that
			// into an Error response.
			httpClient.Timeout = TimeSpan.FromSeconds(50);
			using var responseMessage = await httpClient.SendAsync(restRequest, cancellationToken);

			if (!responseMessage.IsSuccessStatusCode)
			{
				// The body is read only for the log, so the reply text is recorded but not
				// returned to the caller.
				var errorResponseMessage = await responseMessage.Content.ReadAsStringAsync(cancellationToken);

				Log.Error("MDCloud API key validation failed; HTTP code: {StatusCode}; Message: {ErrorMessage}", responseMessage.StatusCode, errorResponseMessage);

				// 401 is the only status mapped to the invalid key Warning; 403, 404, 5xx and all
				// others fall through to the generic Error.
				if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new ValidateMdCloudApiKeyQueryResponse
					{
						Result = ResultType.Warning,
						ResponseKey = "REST_API_MSG_SCAN_INSTANCE_INVALID_API_KEY",
						ResponseMessage = "Invalid API Key for the Scan Instance"
					};
				}

				return GenerateInternalErrorResponse();
			}

			// A body of JSON null deserializes to null and is reported as an Error rather than an
			// unpaid key. A body without paid_user leaves PaidStatus at 0 and fails the paid
			// check.
			var content = await responseMessage.Content.ReadFromJsonAsync<ApiKeyResponse>(cancellationToken);
			if (content is null)
			{
				Log.Error("MDCloud API key validation failed: No content in response");
				return GenerateInternalErrorResponse();
			}

			return ValidateApiKeyResponse(content);
		}
		catch (Exception ex)
		{
			// Because every exception is caught, a cancellation during the request also returns an
			// Error response carrying the exception instead of propagating.
			Log.Error(ex, "Failed to validate MDCloud API key");
			return new ValidateMdCloudApiKeyQueryResponse
			{
				Result = ResultType.Error,
				ResponseMessage = "An error occurred",
				ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
				Exception = ex,
			};
		}
	}

	[Serializable]
	private sealed class ApiKeyResponse
	{
		/// <summary>
		/// Maps the paid_user field of the reply, which must be a JSON number to bind to this int.
		/// </summary>
		[JsonPropertyName("paid_user")]
		public int PaidStatus { get; set; }
	}

	/// <summary>
	/// Only the exact value 1 counts as paid; 0, 2 or any other number fails the check.
	/// </summary>
	private const int PaidUserStatus = 1;

	/// <summary>
	/// The caller passes this only after its null check, so content is non-null here.
	/// </summary>
	private static ValidateMdCloudApiKeyQueryResponse ValidateApiKeyResponse(ApiKeyResponse? content)
	{
		if (content!.PaidStatus != PaidUserStatus)
		{
			Log.Error("MDCloud API key validation failed: Key is either a Community one or has expired");
			return GenerateInvalidPaidUserErrorResponse();
		}

		return new ValidateMdCloudApiKeyQueryResponse
		{
			Result = ResultType.Success,
		};
	}

	private static ValidateMdCloudApiKeyQueryResponse GenerateInvalidPaidUserErrorResponse()
	{
		Log.Error("MDCloud API key validation failed: Key is either a Community one or has expired");
		return new ValidateMdCloudApiKeyQueryResponse
		{
			Result = ResultType.Warning,
			ResponseMessage = "We were unable to add the provided MD Cloud Scan Instance. " +
				"The API Key may be a Community one or it may have expired. Please reach out to our sales team for assistance.",
			ResponseKey = "REST_API_MSG_INVALID_MDCLOUD_API_FREE_KEY_NOT_SUPPORTED"
		};
	}


	private static ValidateMdCloudApiKeyQueryResponse GenerateInternalErrorResponse()
	{
		return new ValidateMdCloudApiKeyQueryResponse
		{
			Result = ResultType.Error,
			ResponseMessage = "An error occurred",
			ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
		};
	}
}
