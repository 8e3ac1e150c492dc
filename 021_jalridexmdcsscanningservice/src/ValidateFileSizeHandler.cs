/*
 * Rejects a file that is larger than its workflow rule allows on the chosen scan instance. It
 * reads the instance from the cache and, for MD Core instances only, asks for that server's
 * workflow rules. It then compares the file's size with the matching rule's limit. Failures to
 * find the instance or fetch the rules are passed back as the result.
 */
namespace jalridex.mdcs.scanning.service;

internal sealed class ValidateFileSizeRequest : IRequest<ValidateFileSizeResponse>
{
    public required string WorkflowRule { get; init; }
    public required string ScanInstanceId { get; init; }
    public required long FileSize { get; init; }
    public bool HasApiKey { get; init; }
}

internal sealed class ValidateFileSizeResponse : HandlerResponse;

/// <summary>
/// Checks the file's size against the maximum file size of the workflow rule on the scan instance.
/// A rule without a limit (0) or a cloud instance accepts any size.
/// </summary>
internal sealed class ValidateFileSizeHandler(IMediator mediator, ICachedProvider<ScanInstanceDto> scanInstanceCachedProvider)
    : IRequestHandler<ValidateFileSizeRequest, ValidateFileSizeResponse>
{
    public async Task<ValidateFileSizeResponse> Handle(ValidateFileSizeRequest request, CancellationToken cancellationToken)
    {
        var scanInstance = await scanInstanceCachedProvider.GetById(request.ScanInstanceId, cancellationToken);
        if (scanInstance is null)
        {
            // An unknown instance id yields NotFound rather than an exception.
            return new ValidateFileSizeResponse { Result = ResultType.NotFound, ResponseMessage = $"Scan instance {request.ScanInstanceId} not found" };
        }

        if (scanInstance.ScanInstanceType != ScanInstanceTypeDto.MdCore)
        {
            return new ValidateFileSizeResponse { Result = ResultType.Success };
        }

        var rulesResponse = await mediator.Send(new GetWorkflowRulesMdCoreRequest { Url = scanInstance.Url, ApiKey = scanInstance.ApiKey }, cancellationToken);
        if (rulesResponse.Result != ResultType.Success)
        {
            // The rules response is copied through unchanged, so its retry semantics reach the
            // caller.
            return new ValidateFileSizeResponse { Result = rulesResponse.Result, ResponseMessage = rulesResponse.ResponseMessage, ResponseKey = rulesResponse.ResponseKey, Exception = rulesResponse.Exception };
        }

        // The rule is matched by exact, case-sensitive name. A missing rule or a null limit gives
        // 0, which accepts any size.
        var maxFileSize = rulesResponse.WorkflowRules?.FirstOrDefault(rule => rule.Name == request.WorkflowRule)?.MaxFileSize ?? 0;
        // The limit itself is allowed. With a limit of 1000, a 1000-byte file passes and a
        // 1001-byte file fails.
        if (maxFileSize > 0 && request.FileSize > maxFileSize)
        {
            return new ValidateFileSizeResponse
            {
                Result = ResultType.FailedNoRetry,
                ResponseMessage = $"The file size {request.FileSize} exceeds the maximum {maxFileSize} of rule {request.WorkflowRule}",
                ResponseKey = "SCAN_FILE_SIZE_EXCEEDS_RULE_LIMIT"
            };
        }

        return new ValidateFileSizeResponse { Result = ResultType.Success };
    }
}
