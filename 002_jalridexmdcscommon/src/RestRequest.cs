namespace jalridex.mdcs.common;

/// <summary>
/// An HTTP request that carries its own id, so progress and log lines can be tied to it.
/// </summary>
public class RestRequest : HttpRequestMessage
{
    public RestRequest(HttpMethod method, string requestUri) : base(method, requestUri) { }

    public RestRequest(HttpMethod method, Uri requestUri) : base(method, requestUri) { }

    public Guid RequestId { get; } = Guid.NewGuid();

    public void AddHeader(string name, string value) => Headers.TryAddWithoutValidation(name, value);
}
