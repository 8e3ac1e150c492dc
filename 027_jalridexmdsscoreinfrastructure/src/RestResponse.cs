namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Base of the responses the services return; Result tells the caller whether the request
/// succeeded, the key and message describe it.
/// </summary>
[Serializable]
public class RestResponse
{
    public ResultType Result { get; init; }
    public string ResponseKey { get; set; }
    public string ResponseMessage { get; set; }
    public Dictionary<string, string>? ResponseMessageParams { get; set; }

    public enum ResultType
    {
        Success,
        Error,
        // The name the job dispatcher's (012) tests use.
        Ok = Success
    }
}
