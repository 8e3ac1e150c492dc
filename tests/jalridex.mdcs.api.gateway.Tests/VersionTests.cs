/*
 * Smoke tests that call the gateway through the shared collection fixture's HTTP client and expect
 * success from the version endpoint and the generated OpenAPI document, putting the response body
 * in the failure message.
 */
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

[Collection(nameof(GatewayCollection))]
public sealed class VersionTests(GatewayFixture fixture)
{
    [Fact]
    public async Task Version_Answers()
    {
        var response = await fixture.CreateClient().GetAsync("/api/version");
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Swagger_Document_Answers()
    {
        var response = await fixture.CreateClient().GetAsync("/api/docs/v1/swagger.json");
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
    }
}
