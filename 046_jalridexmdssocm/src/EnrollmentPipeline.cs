/*
 * Decides whether enrollment may go ahead by probing the server's integration info endpoint, and
 * on a go-ahead delegates to the CM8 enrollment pipeline. Only a definite "not CM10" answer
 * proceeds. A CM10 server or a failed probe returns an Invalid enrollment-failed response without
 * calling any pipeline.
 */
using System.Net;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.ocm;

public sealed class EnrollmentPipeline : IEnrollmentPipeline
{
    private readonly ICm8EnrollmentPipeline _cm8Pipeline;
    private readonly IHttpClientFactory _httpClientFactory;

    public EnrollmentPipeline(ICm10EnrollmentPipeline cm10Pipeline, ICm8EnrollmentPipeline cm8Pipeline, IHttpClientFactory httpClientFactory)
    {
        _cm8Pipeline = cm8Pipeline;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<EnrollmentPipelineCommandResponse> Handle(EnrollmentPipelineCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var isCm10 = await IsCm10Async(request.ServerApi, cancellationToken);
        // The probe has three outcomes. True and null both abort here; only false reaches the CM8
        // pipeline.
        if (isCm10 is null or true)
        {
            if (isCm10 is null)
                Log.Error("CM version detection probe failed for {ServerApi} — aborting enrollment", request.ServerApi);
            else
                Log.Error("CM10 server detected for {ServerApi} — not supported, aborting enrollment", request.ServerApi);
            return new EnrollmentPipelineCommandResponse
            {
                Result = HandlerResponse.ResultType.Invalid,
                ResponseKey = "REST_API_MSG_FAILED_TO_ENROLL",
                ResponseMessage = "Enrollment to OCM failed"
            };
        }

        return await _cm8Pipeline.Handle(request, cancellationToken);
    }

    private async Task<bool?> IsCm10Async(string serverApi, CancellationToken ct)
    {
        try
        {
            // An unparsable ServerApi makes new Uri throw, and the catch below turns that into
            // null.
            var probeUri = new Uri(serverApi + "/mdss/api/v2/integration/info");
            var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
            using var request = new HttpRequestMessage(HttpMethod.Get, probeUri);
            using var response = await client.SendAsync(request, ct);
            // A 2xx, 401 or 403 reply means the endpoint exists. For example, 200 or 403 gives
            // true, while 404 or 500 gives false and enrollment continues with CM8.
            return response.IsSuccessStatusCode
                || response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "CM version detection probe failed — could not reach {ServerApi}", serverApi);
            return null;
        }
    }
}
