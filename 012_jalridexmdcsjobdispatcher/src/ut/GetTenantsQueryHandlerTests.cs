/*
 * NUnit tests for the tenant list query handler, run against a mocked tenant repository. They
 * cover the null constructor guard, a repository returning two tenants, one returning none, and
 * one that throws. Each response is checked for its result type, response key and tenant list.
 */
using Moq;
using NUnit.Framework;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.job.dispatcher.ut;

/// <summary>
/// Tests for GetTenantsQueryHandler
/// </summary>
public class GetTenantsQueryHandlerTests
{
    private Mock<ITenantRepository> _mockTenantRepository = null!;
    private GetTenantsQueryHandler _handler = null!;

    /// <summary>
    /// Runs before each test, so every test gets its own mock and handler and no setup carries
    /// over.
    /// </summary>
    [SetUp]
    public void Setup()
    {
        _mockTenantRepository = new Mock<ITenantRepository>();
        _handler = new GetTenantsQueryHandler(_mockTenantRepository.Object);
    }

    #region Constructor - IV

    /// <summary>
    /// The guard in the constructor throws before any handler exists.
    /// </summary>
    [Test]
    public void Constructor_WithNullRepository_ThrowsArgumentNullException()
    {
        // Act & Assert
        Assert.Throws<ArgumentNullException>(() => new GetTenantsQueryHandler(null!));
    }

    #endregion

    #region Handle - Positive - P

    [Test]
    public async Task Handle_WhenTenantsExist_ReturnsOkWithList()
    {
        // Arrange
        var tenants = new List<Tenant>
        {
            new Tenant
            {
                // The first tenant has both dates set and the second has neither, so the mapping
                // receives both filled and null timestamps.
                Id = "00000000-0000-0000-0000-000000000001",
                CustomerName = "customer1",
                CreatedAt = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow
            },
            new Tenant
            {
                Id = "00000000-0000-0000-0000-000000000002",
                CustomerName = "customer2",
                CreatedAt = null,
                LastUpdated = null
            }
        };
        // The mock returns this list for any cancellation token.
        _mockTenantRepository
            .Setup(r => r.GetAll(It.IsAny<CancellationToken>()))
            .ReturnsAsync(tenants);

        // Act
        var result = await _handler.Handle(new GetTenantsQueryRequest(), CancellationToken.None);

        // Assert
        Assert.Multiple(() =>
        {
            Assert.That(result.Result, Is.EqualTo(RestResponse.ResultType.Ok));
            Assert.That(result.Tenants, Is.Not.Null);
            // ToList enumerates the deferred projection, so the mapping from Tenant to TenantDto
            // runs at this point.
            var tenantList = result.Tenants?.ToList();
            Assert.That(tenantList?.Count, Is.EqualTo(2));
            
            // Looks the tenant up by id rather than by position; only the first tenant's fields
            // are checked.
            var firstTenant = tenantList?.FirstOrDefault(t => t.Id == "00000000-0000-0000-0000-000000000001");
            Assert.That(firstTenant?.CustomerName, Is.EqualTo("customer1"));
            Assert.That(firstTenant?.CreatedAt, Is.Not.Null);
            Assert.That(firstTenant?.LastUpdated, Is.Not.Null);
        });

        // The repository is queried exactly once per request.
        _mockTenantRepository.Verify(r => r.GetAll(It.IsAny<CancellationToken>()), Times.Once);
    }

    #endregion

    #region Handle - Negative - U

    /// <summary>
    /// An empty repository result still yields a non-null, empty tenant sequence rather than an
    /// error response.
    /// </summary>
    [Test]
    public async Task Handle_WhenNoTenantsExist_ReturnsOkWithEmptyList()
    {
        // Arrange
        _mockTenantRepository
            .Setup(r => r.GetAll(It.IsAny<CancellationToken>()))
            .ReturnsAsync([]);

        // Act
        var result = await _handler.Handle(new GetTenantsQueryRequest(), CancellationToken.None);

        // Assert
        Assert.Multiple(() =>
        {
            Assert.That(result.Result, Is.EqualTo(RestResponse.ResultType.Ok));
            Assert.That(result.Tenants, Is.Not.Null);
            Assert.That(result.Tenants, Is.Empty);
        });
    }

    /// <summary>
    /// A plain Exception from the repository is not an OperationCanceledException, so the handler
    /// catches it and returns an error response instead of throwing.
    /// </summary>
    [Test]
    public async Task Handle_WhenExceptionThrown_ReturnsErrorResponse()
    {
        // Arrange
        _mockTenantRepository
            .Setup(r => r.GetAll(It.IsAny<CancellationToken>()))
            .ThrowsAsync(new Exception("Database connection failed"));

        // Act
        var result = await _handler.Handle(new GetTenantsQueryRequest(), CancellationToken.None);

        // Assert
        Assert.Multiple(() =>
        {
            Assert.That(result.Result, Is.EqualTo(RestResponse.ResultType.Error));
            Assert.That(result.ResponseKey, Is.EqualTo("REST_API_MSG_AN_ERROR_OCCURRED"));
            // The error response never assigns Tenants, so it keeps its null initializer.
            Assert.That(result.Tenants, Is.Null);
        });
    }

    #endregion
}
