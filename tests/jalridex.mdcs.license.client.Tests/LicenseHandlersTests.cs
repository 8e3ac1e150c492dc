/*
 * Tests the license command and query handlers against mocked ILicenseClient and
 * ILicenseTenantIdProvider. Each handler asks the tenant provider for the tenant, builds a service
 * request, and turns the reply or the gRPC error into a HandlerResponse result plus DTO fields.
 * The tests check both that mapping and the requests the handlers send.
 */
using Grpc.Core;
using jalridex.mdcs.common;
using jalridex.mdcs.license.client;
using jalridex.mdss.eventbus.common;
using Moq;
using Xunit;

namespace jalridex.mdcs.license.client.Tests;

public class LicenseHandlersTests
{
    private readonly Mock<ILicenseClient> _client = new();
    private readonly Mock<ILicenseTenantIdProvider> _tenant = new();

    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with fresh mocks. The
    /// tenant provider always answers "tenant-1".
    /// </summary>
    public LicenseHandlersTests() =>
        _tenant.Setup(t => t.GetTenantIdForLicensingAsync(It.IsAny<CancellationToken>())).ReturnsAsync("tenant-1");

    [Fact]
    public async Task Validate_RelaysTheServiceResultForTheSystemTenant()
    {
        // This setup matches only requests for tenant-1. Getting Expired back therefore shows the
        // handler used the provider's tenant, and the assertions check the service enum is mapped
        // onto the DTO enum.
        _client.Setup(c => c.Validate(It.Is<ValidateLicenseRequest>(r => r.TenantId == "tenant-1"), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new LicenseValidationResponse { ValidationResult = LicenseValidationResponse.Types.ValidationResult.Expired });

        var response = await new ValidateLicenseCommandHandler(_client.Object, _tenant.Object).Handle(new ValidateLicenseCommandRequest(), default);

        Assert.Equal(HandlerResponse.ResultType.Success, response.Result);
        Assert.Equal(LicenseValidationDto.ValidationResultType.Expired, response.LicenseValidation.ValidationResult);
    }

    [Fact]
    public async Task Validate_ServiceUnreachable_IsCommunicationError()
    {
        // An Unavailable RpcException is expected to come back as a NetworkError result with
        // CommunicationError validation, not to escape from Handle.
        _client.Setup(c => c.Validate(It.IsAny<ValidateLicenseRequest>(), It.IsAny<CancellationToken>()))
            .ThrowsAsync(new RpcException(new Status(StatusCode.Unavailable, "down")));

        var response = await new ValidateLicenseCommandHandler(_client.Object, _tenant.Object).Handle(new ValidateLicenseCommandRequest(), default);

        Assert.Equal(HandlerResponse.ResultType.NetworkError, response.Result);
        Assert.Equal(LicenseValidationDto.ValidationResultType.CommunicationError, response.LicenseValidation.ValidationResult);
    }

    [Fact]
    public async Task GetLicense_NoLicenceStored_IsNotFoundWithValidationResult()
    {
        // GetLicense returns null to mean no licence is stored. Validate and
        // GetCurrentDeploymentId also get replies, so any of these calls the handler makes is
        // answered.
        _client.Setup(c => c.GetLicense(It.IsAny<GetLicenseRequest>(), It.IsAny<CancellationToken>())).ReturnsAsync((LicenseResponse)null);
        _client.Setup(c => c.Validate(It.IsAny<ValidateLicenseRequest>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new LicenseValidationResponse { ValidationResult = LicenseValidationResponse.Types.ValidationResult.NotFound });
        _client.Setup(c => c.GetCurrentDeploymentId(It.IsAny<CancellationToken>())).ReturnsAsync(new DeploymentIdResponse { DeploymentId = "d" });

        var response = await new GetLicenseQueryHandler(_client.Object, _tenant.Object).Handle(new GetLicenseQueryRequest(), default);

        Assert.Equal(HandlerResponse.ResultType.NotFound, response.Result);
        Assert.Equal(LicenseValidationDto.ValidationResultType.NotFound, response.LicenseValidation.ValidationResult);
    }

    [Fact]
    public async Task Deactivate_NoLicenceStored_DoesNotDeactivate()
    {
        _client.Setup(c => c.GetLicense(It.IsAny<GetLicenseRequest>(), It.IsAny<CancellationToken>())).ReturnsAsync((LicenseResponse)null);

        var response = await new DeactivateLicenseCommandHandler(_client.Object, _tenant.Object)
            .Handle(new DeactivateLicenseCommandRequest { UserInfo = new UserInfo { UserId = "u", UserName = "n" } }, default);

        Assert.Equal(HandlerResponse.ResultType.NotFound, response.Result);
        // Times.Never checks that the handler stops after the empty GetLicense and never sends a
        // deactivation.
        _client.Verify(c => c.Deactivate(It.IsAny<DeactivationRequest>(), It.IsAny<CancellationToken>()), Times.Never);
    }

    [Fact]
    public async Task OnlineActivation_Failure_ReturnsTheServiceKeyAndSendsTheActingUser()
    {
        OnlineActivationRequest sent = null;
        // The callback keeps the request the handler built, so its fields can be checked after
        // Handle returns.
        _client.Setup(c => c.ActivateOnline(It.IsAny<OnlineActivationRequest>(), It.IsAny<CancellationToken>()))
            .Callback<OnlineActivationRequest, CancellationToken>((r, _) => sent = r)
            .ReturnsAsync(new ActivationResponse { ActivationResult = ActivationResponse.Types.ActivationResult.Failure, ResponseKey = "KEY", ResponseMessage = "no" });

        var response = await new OnlineActivationCommandHandler(_client.Object, _tenant.Object)
            .Handle(new OnlineActivationCommandRequest { Key = "abc", UserInfo = new UserInfo { UserId = "u1", UserName = "alice" } }, default);

        Assert.Equal(HandlerResponse.ResultType.Failed, response.Result);
        // A Failure activation still passes the service's ResponseKey through to the caller.
        Assert.Equal("KEY", response.ResponseKey);
        Assert.Equal(("abc", "tenant-1", "u1", "alice"), (sent.ActivationKey, sent.TenantId, sent.UserInfo.UserId, sent.UserInfo.UserName));
    }
}
