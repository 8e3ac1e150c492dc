/*
 * Checks which failures the Graph API retry policy retries: a 503 is retried and a 404 is not.
 * Also checks how MicrosoftGraphStorageException.GetServiceErrorCode reads a code from a Graph
 * ODataError or from an MSAL service exception wrapped in an authentication failure, and falls
 * back to an empty string for any other inner exception.
 */
using Azure.Identity;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using Xunit;

namespace jalridex.mdcs.microsoft.Tests;

public sealed class GraphRulesTests
{
    [Fact]
    public async Task OnlyThrottlingServerAndNetworkFailuresAreRetried()
    {
        var policy = new GraphApiRetryPolicyFactory().CreateRetryPolicy();
        var calls = 0;
        // The first call throws a 503 and the second succeeds, so exactly two calls means one
        // retry.
        await policy.ExecuteAsync(() => ++calls == 1 ? throw new ODataError { ResponseStatusCode = 503 } : Task.CompletedTask);
        Assert.Equal(2, calls);

        calls = 0;
        // A 404 is rethrown on the first attempt; a count of 1 shows it was not retried.
        await Assert.ThrowsAsync<ODataError>(() => policy.ExecuteAsync(() =>
        {
            calls++;
            throw new ODataError { ResponseStatusCode = 404 };
        }));
        Assert.Equal(1, calls);
    }

    [Fact]
    public void TheServiceErrorCodeComesFromGraphOrFromTheSignInService()
    {
        var graphError = new ODataError { Error = new MainError { Code = "Authorization_RequestDenied" } };
        var signInError = new AuthenticationFailedException("sign-in failed", new MsalServiceException("invalid_client", "AADSTS7000215"));

        Assert.Equal("Authorization_RequestDenied", MicrosoftGraphStorageException.GetServiceErrorCode(new MicrosoftGraphStorageException("x", graphError)));
        // For a sign-in failure the code comes from the inner MsalServiceException's error code,
        // the first constructor argument.
        Assert.Equal("invalid_client", MicrosoftGraphStorageException.GetServiceErrorCode(new StorageDrivesRequestException("x", signInError)));
        Assert.Equal(string.Empty, MicrosoftGraphStorageException.GetServiceErrorCode(new MicrosoftGraphStorageException("x", new TimeoutException())));
    }
}
