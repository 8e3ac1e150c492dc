/*
 * Unit tests for the completed-job cleanup handler using xUnit and Moq. Each test gets a fresh
 * handler over a mocked repository and tenant provider. The test sets the deletion count the
 * repository reports, then checks that the handler calls DeleteCompletedOlderThan exactly once and
 * returns normally.
 */
using Moq;
using Xunit;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher.ut;

public sealed class DeleteOldCompletedJobsCommandHandlerTests
{
    private readonly Mock<IScheduledJobRepository> _repositoryMock;
    private readonly Mock<IEventBusTenantProvider> _eventBusTenantProviderMock;
    private readonly DeleteOldCompletedJobsCommandHandler _handler;

    public DeleteOldCompletedJobsCommandHandlerTests()
    {
        _repositoryMock = new Mock<IScheduledJobRepository>();
        _eventBusTenantProviderMock = new Mock<IEventBusTenantProvider>();
        // Supplies a tenant id so the multi-tenant log branch has one to read if that mode is
        // enabled.
        _eventBusTenantProviderMock.Setup(m => m.TenantId).Returns(Guid.Empty.ToString());
        _handler = new DeleteOldCompletedJobsCommandHandler(_repositoryMock.Object, _eventBusTenantProviderMock.Object);
    }

    #region O#

    [Fact]
    public async Task Handle_NoOldCompletedJobs_CallsDeleteCompletedOlderThan()
    {
        // Arrange
        _repositoryMock
            .Setup(r => r.DeleteCompletedOlderThan(It.IsAny<DateTime>(), CancellationToken.None))
            .ReturnsAsync(0);

        var request = new DeleteOldCompletedJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _repositoryMock.Verify(
            r => r.DeleteCompletedOlderThan(It.IsAny<DateTime>(), CancellationToken.None),
            Times.Once);
    }

    #endregion

    #region I#

    [Fact]
    public async Task Handle_OldCompletedJobsExist_DeletesThem()
    {
        // Arrange
        _repositoryMock
            .Setup(r => r.DeleteCompletedOlderThan(It.IsAny<DateTime>(), CancellationToken.None))
            .ReturnsAsync(5);

        var request = new DeleteOldCompletedJobsCommandRequest();

        // Act
        var result = await _handler.Handle(request, CancellationToken.None);

        // Assert
        Assert.Equal(MediatR.Unit.Value, result);
        _repositoryMock.Verify(
            r => r.DeleteCompletedOlderThan(It.IsAny<DateTime>(), CancellationToken.None),
            Times.Once);
    }

    #endregion
}
