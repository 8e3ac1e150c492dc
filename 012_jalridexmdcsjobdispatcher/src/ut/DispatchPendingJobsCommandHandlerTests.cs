/*
 * xUnit and Moq tests for the pending-job dispatch handler, built on a mocked repository and event
 * bus. One test checks that an empty pending batch publishes no execute event. The other supplies
 * three pending jobs, lets every claim succeed, and checks that each job gets one claim attempt.
 */
using Moq;
using Xunit;

namespace jalridex.mdcs.job.dispatcher.ut;

public sealed class DispatchPendingJobsCommandHandlerTests
{
    private readonly Mock<IScheduledJobRepository> _repositoryMock;
    private readonly Mock<IEventBusService> _eventBusMock;
    private readonly DispatchPendingJobsCommandHandler _handler;

    public DispatchPendingJobsCommandHandlerTests()
    {
        _repositoryMock = new Mock<IScheduledJobRepository>();
        _eventBusMock = new Mock<IEventBusService>();
        _handler = new DispatchPendingJobsCommandHandler(_repositoryMock.Object, _eventBusMock.Object);
    }

    #region O#

    [Fact]
    public async Task Handle_NoPendingJobs_DoesNothing()
    {
        // Arrange
        _repositoryMock
            .Setup(r => r.GetPendingJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync([]);

        var request = new DispatchPendingJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _eventBusMock.Verify(
            e => e.PublishExecuteScheduledJobEvent(It.IsAny<jalridex.mdss.eventbus.common.ExecuteScheduledJobEvent>(), It.IsAny<string>(), It.IsAny<CancellationToken>()),
            Times.Never);
    }

    #endregion

    #region I#

    [Fact]
    public async Task Handle_PendingJobs_ClaimsAll()
    {
        // Arrange
        var jobs = new List<ScheduledJob>
        {
            CreateTestJob("job-1"),
            CreateTestJob("job-2"),
            CreateTestJob("job-3")
        };

        _repositoryMock
            .Setup(r => r.GetPendingJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(jobs);
        // Every claim succeeds, whatever the job id.
        _repositoryMock
            .Setup(r => r.UpdatePendingJobToInProgress(It.IsAny<string>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(true);

        var request = new DispatchPendingJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _repositoryMock.Verify(
            r => r.UpdatePendingJobToInProgress(It.IsAny<string>(), It.IsAny<CancellationToken>()),
            Times.Exactly(3));
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds a pending job that is due now with an empty JSON payload; only the id differs between
    /// calls.
    /// </summary>
    private static ScheduledJob CreateTestJob(string id)
    {
        return new ScheduledJob
        {
            Id = id,
            JobName = "TestJob",
            Payload = "{}",
            Status = ScheduledJobStatus.Pending,
            NextRunAt = DateTime.UtcNow
        };
    }

    #endregion
}
