/*
 * Reports which of four scanning technologies a named workflow rule on a scan instance enables, by
 * reading its option values over the instance's REST API. Handle puts the base address and API key
 * header on a client, then GetMdRule lists all rules and picks the one whose name matches. If that
 * rule has a workflow id, GetMdParentRule fetches the workflow so its values can act as fallbacks.
 * GetOptionValues keeps only the four technology keys from either JSON object, and GetValue turns
 * each into a status. The client is created per call and disposed in Handle's finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdcs.scanning
{
  public sealed class
    GetMdCoreInstanceTechnologiesCommandHandler : IRequestHandler<GetMdCoreInstanceTechnologiesCommandRequest,
    GetMdCoreInstanceTechnologiesCommandResponse>
  {
    /// <summary>
    /// Supplies a fresh named client on each Handle call; that client gets this request's URL and
    /// key and is then disposed.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Header name under which the API key is sent on both GET calls.
    /// </summary>
    private const string ApiKeyHeader = "apiKey";
    /// <summary>
    /// Returns every rule as a JSON array; the wanted rule is found by name in this code, not by
    /// the server.
    /// </summary>
    private const string RuleEndpoint = "admin/config/rule";
    /// <summary>
    /// The workflow id is appended as a path segment to fetch the parent whose option values serve
    /// as fallbacks.
    /// </summary>
    private const string ParentRuleEndpoint = "admin/config/workflow";

    // Option value keys used for "supported technologies" in md-core rules
    private const string DlpKey = "dlp.filescan";
    private const string DeepCdrKey = "ds.filescan";
    private const string SandBoxKey = "filescanio.filescan";
    private const string MetascanKey = "scan.filescan";

    public GetMdCoreInstanceTechnologiesCommandHandler(IHttpClientFactory httpClientFactory)
    {
      _httpClientFactory = httpClientFactory;
    }

    public async Task<GetMdCoreInstanceTechnologiesCommandResponse> Handle(
      GetMdCoreInstanceTechnologiesCommandRequest request,
      CancellationToken cancellationToken)
    {
      // Throws OperationCanceledException before any request if the token is already cancelled.
      cancellationToken.ThrowIfCancellationRequested();

      // Without a key nothing is queried; the call still succeeds but every technology is Unknown,
      // which callers can tell apart from Disabled.
      if (string.IsNullOrEmpty(request.ScanInstanceApiKey))
      {
        return new GetMdCoreInstanceTechnologiesCommandResponse
        {
          Result = HandlerResponse.ResultType.Success,
          Technologies = UnknownStatus()
        };
      }

      // Client state set below belongs to this call alone; the finally block disposes it on every
      // path, and exceptions from the URL parse or the HTTP calls still propagate to the caller
      // after that.
      var httpClient = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
      try
      {
        // new Uri throws UriFormatException for a malformed or relative URL, and nothing in this
        // method catches it.
        httpClient.BaseAddress = new Uri(request.ScanInstanceUrl);
        httpClient.DefaultRequestHeaders.Add(ApiKeyHeader, request.ScanInstanceApiKey);

        // An unsuccessful status and a missing rule name both yield a null rule here, and both
        // lead to the same Failure response.
        var mdRule = await GetMdRule(httpClient, request.WorkflowRule, cancellationToken);
        if (mdRule.mdRule == null)
        {
          return new GetMdCoreInstanceTechnologiesCommandResponse
          {
            Result = HandlerResponse.ResultType.Failure,
            ResponseMessage = "An error occurred",
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            Technologies = UnknownStatus()
          };
        }

        MdCoreRule? parentRule = null;
        // Only rules tied to a workflow cost a second request; if that fetch fails it returns null
        // and the rule's own values are used alone.
        if (mdRule.mdRule.WorkflowId != null)
        {
          parentRule = await GetMdParentRule(httpClient, mdRule.mdRule.WorkflowId!.Value, cancellationToken);
        }

        var technologies = GetTechnologiesFromRule(mdRule.mdRule, parentRule);

        return new GetMdCoreInstanceTechnologiesCommandResponse
        {
          Result = HandlerResponse.ResultType.Success,
          Technologies = technologies
        };
      }
      finally
      {
        httpClient?.Dispose();
      }
    }

    /// <summary>
    /// Each of the four keys is resolved independently, so one result can mix values taken from the
    /// rule and values taken from its parent.
    /// </summary>
    private static WorkflowSupportedTechnologiesDto GetTechnologiesFromRule(MdCoreRule rule, MdCoreRule? parentRule)
    {
      return new WorkflowSupportedTechnologiesDto
      {
        Dlp = GetValue(DlpKey, rule, parentRule),
        DeepCdr = GetValue(DeepCdrKey, rule, parentRule),
        SandBox = GetValue(SandBoxKey, rule, parentRule),
        Metascan = GetValue(MetascanKey, rule, parentRule),
      };
    }

    /// <summary>
    /// The rule's own value wins, the parent is consulted only when the rule has none, and only a
    /// value that parses as boolean true gives Available. For example a JSON true becomes CLR true,
    /// prints as "True" and gives Available; a JSON 1 becomes long 1, prints as "1", fails
    /// bool.TryParse and gives Disabled; a key missing from both also gives Disabled, not Unknown.
    /// </summary>
    private static SupportedTechnologyDto GetValue(string valueKey, MdCoreRule rule, MdCoreRule? parentRule)
    {
      object? value = null;

      // A null OptionValues skips the lookup and leaves value null.
      rule.OptionValues?.TryGetValue(valueKey, out value);

      // A rule value of false is not null, so the parent never overrides it.
      if (value == null && parentRule != null)
        parentRule.OptionValues?.TryGetValue(valueKey, out value);

      // bool.TryParse ignores case and surrounding whitespace, so a string "TRUE" counts as well.
      if (value != null && bool.TryParse(value.ToString()!, out var boolValue))
      {
        if (!boolValue)
          return new SupportedTechnologyDto { Status = TechnologyStatusDto.Disabled };
        return new SupportedTechnologyDto { Status = TechnologyStatusDto.Available };
      }
      else
      {
        // Missing or non-boolean values are reported as Disabled.
        return new SupportedTechnologyDto { Status = TechnologyStatusDto.Disabled };
      }
    }

    /// <summary>
    /// Returns the first rule whose name equals ruleName under ordinal, case-sensitive comparison.
    /// The flag is false only on an unsuccessful HTTP status; a successful list with no match gives
    /// true and a null rule.
    /// </summary>
    private static async Task<(bool ok, MdCoreRule? mdRule)> GetMdRule(HttpClient httpClient, string ruleName,
      CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();

      var url = UriUtils.CombineAsUri(httpClient.BaseAddress!, RuleEndpoint);
      // ResponseHeadersRead returns once headers arrive, so the body is streamed into the JSON
      // parser below rather than buffered first.
      var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

      if (!response.IsSuccessStatusCode)
      {
        // The error body is read only so it can appear in the log entry.
        string errorResponse = await response.Content.ReadAsStringAsync(cancellationToken);
        Log.Error(
          "Failed to get MD Core Rule with Name {ruleName} from scan instance URL {baseAddress}, HTTP Response Code: {statusCode}; HTTP Response Message: {errorResponse}",
          ruleName, httpClient.BaseAddress!, response.StatusCode, errorResponse);
        return (false, null);
      }

      var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
      await using (stream)
      {
        // EnumerateArray below throws if the root is not a JSON array, and TryGetProperty throws
        // for an item that is not an object; neither is caught in this class.
        using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);

        // Rules can be provided as array
        foreach (var ruleElement in doc.RootElement.EnumerateArray())
        {
          if (ruleElement.TryGetProperty("name", out var nameProp) &&
              nameProp.GetString() == ruleName)
          {
            int? id = GetInt(ruleElement, "id");
            string? name = nameProp.GetString();
            string? description = GetString(ruleElement, "description");
            int? workflow_id = GetInt(ruleElement, "workflow_id");
            int? zone_id = GetInt(ruleElement, "zone_id");
            var optionValues = GetOptionValues(ruleElement);


            return (true, new MdCoreRule
            {
              Id = id,
              Name = name,
              Description = description,
              WorkflowId = workflow_id,
              ZoneId = zone_id,
              OptionValues = optionValues
            });
          }
        }
      }

      // Reached when the list parsed but no rule had the requested name.
      return (true, null);
    }

    /// <summary>
    /// Null for an absent property; a present one that is JSON null, non-numeric or outside int
    /// range makes GetInt32 throw.
    /// </summary>
    private static int? GetInt(JsonElement element, string propertyName)
    {
      var prop = TryGetProperty(element, propertyName);
      return prop?.GetInt32();
    }

    /// <summary>
    /// An absent property or JSON null gives null; any other non-string kind makes GetString throw.
    /// </summary>
    private static string? GetString(JsonElement element, string propertyName)
    {
      var prop = TryGetProperty(element, propertyName);
      return prop?.GetString();
    }

    /// <summary>
    /// Turns the out-parameter pattern into a nullable result so GetInt and GetString can chain
    /// with ?.
    /// </summary>
    private static JsonElement? TryGetProperty(JsonElement element, string propertyName)
    {
      if (!element.TryGetProperty(propertyName, out var prop))
        return null;
      return prop;
    }

    /// <summary>
    /// Converts one option value for the dictionary; GetValue later calls ToString on the result
    /// and parses it as a boolean.
    /// </summary>
    private static object? JsonElementToClr(JsonElement element)
    {
      switch (element.ValueKind)
      {
        case JsonValueKind.Null:
          return null;
        case JsonValueKind.String:
          return element.GetString();
        // For example 3 becomes long 3, while 2.5 fails TryGetInt64 and becomes double 2.5.
        case JsonValueKind.Number:
          // Prefer integral values when possible
          return element.TryGetInt64(out var l) ? l : element.GetDouble();
        case JsonValueKind.True:
          return true;
        case JsonValueKind.False:
          return false;
        // Arrays and objects come back as raw JSON text such as "[1,2]", which never parses as a
        // boolean and so ends up Disabled.
        default:
          // For arrays/objects, return raw text
          return element.GetRawText();
      }
    }

    /// <summary>
    /// Reads the same fields as GetMdRule, but from a single root object, and returns null rather
    /// than a flag on an unsuccessful status.
    /// </summary>
    private static async Task<MdCoreRule?> GetMdParentRule(HttpClient httpClient, int parentRuleId,
      CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();

      var url = UriUtils.CombineAsUri(httpClient.BaseAddress!, ParentRuleEndpoint, parentRuleId.ToString());
      var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

      if (!response.IsSuccessStatusCode)
      {
        string errorResponse = await response.Content.ReadAsStringAsync(cancellationToken);
        Log.Error(
          "Failed to get MD Core Parent Rule with ID {parentRuleId} from scan instance URL {baseAddress}; HTTP Response Code: {statusCode}; HTTP Response Message: {errorResponse}",
          parentRuleId, httpClient.BaseAddress!, response.StatusCode, errorResponse);
        return null;
      }

      var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
      await using (stream)
      {
        using var doc = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        var root = doc.RootElement;

        // As with GetInt, a present id, workflow_id or zone_id holding JSON null or a non-int
        // value makes GetInt32 throw.
        var id = root.TryGetProperty("id", out var idProp) ? idProp.GetInt32() : (int?)null;
        var name = root.TryGetProperty("name", out var nameProp) ? nameProp.GetString() : null;
        var description = root.TryGetProperty("description", out var descProp) ? descProp.GetString() : null;
        var workflowId = root.TryGetProperty("workflow_id", out var workflowProp)
          ? workflowProp.GetInt32()
          : (int?)null;
        var zoneId = root.TryGetProperty("zone_id", out var zoneProp) ? zoneProp.GetInt32() : (int?)null;

        var optionValues = GetOptionValues(root);

        return new MdCoreRule
        {
          Id = id,
          Name = name,
          Description = description,
          WorkflowId = workflowId,
          ZoneId = zoneId,
          OptionValues = optionValues
        };
      }
    }

    /// <summary>
    /// Keeps only the four technology keys and drops JSON null values. Returns null instead of an
    /// empty dictionary when option_values is absent, is not an object or holds none of them;
    /// GetValue treats both cases alike.
    /// </summary>
    private static Dictionary<string, object?>? GetOptionValues(JsonElement root)
    {
      if (!root.TryGetProperty("option_values", out var optionValuesElement) ||
          optionValuesElement.ValueKind != JsonValueKind.Object)
      {
        return null;
      }

      var dict = new Dictionary<string, object?>();
      foreach (var key in new[] { DlpKey, DeepCdrKey, SandBoxKey, MetascanKey })
      {
        if (optionValuesElement.TryGetProperty(key, out var prop))
        {
          var value = JsonElementToClr(prop);
          if (value != null)
          {
            dict[key] = value;
          }
        }
      }

      return dict.Count > 0 ? dict : null;
    }

    /// <summary>
    /// All four Unknown; used when no API key was given or the named rule could not be obtained.
    /// </summary>
    private static WorkflowSupportedTechnologiesDto UnknownStatus()
    {
      return new WorkflowSupportedTechnologiesDto
      {
        DeepCdr = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
        Dlp = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
        SandBox = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
        Metascan = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
      };
    }

    /// <summary>
    /// Holds one rule or workflow, filled field by field from JsonDocument in this class; the
    /// JsonPropertyName attributes name the same JSON fields that the parsing code reads.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    [Serializable]
    private sealed class MdCoreRule
    {
      [JsonPropertyName("id")] public int? Id { get; init; }

      [JsonPropertyName("name")] public string? Name { get; init; }

      [JsonPropertyName("description")] public string? Description { get; init; }

      [JsonPropertyName("option_values")] public Dictionary<string, object?>? OptionValues { get; init; }

      [JsonPropertyName("workflow_id")] public int? WorkflowId { get; init; }

      [JsonPropertyName("zone_id")] public int? ZoneId { get; init; }
    }
  }
}
