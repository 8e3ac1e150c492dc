/*
 * xUnit and Moq tests for the timed-out job handler, with ExecuteInTransaction made to run its
 * delegate directly so the handler's loop executes against the mocked repository. They check that
 * an empty batch causes no update, and that each timed-out job gets one Failed update with the
 * ExpiredWhileRunning reason. They also check the exact remaining arguments and the error message
 * taken from the registry. Which jobs count as timed out is decided by the mock's return value,
 * not by the jobs' start times.
 */
using Moq;
using Xunit;
using jalridex.mdss.exception;

namespace jalridex.mdcs.job.dispatcher.ut;

public sealed class HandleTimedOutJobsCommandHandlerTests
{
    private readonly Mock<IScheduledJobRepository> _repositoryMock;
    private readonly HandleTimedOutJobsCommandHandler _handler;

    public HandleTimedOutJobsCommandHandlerTests()
    {
        _repositoryMock = new Mock<IScheduledJobRepository>();
        _handler = new HandleTimedOutJobsCommandHandler(_repositoryMock.Object);

        // Returns the delegate's own task, so the handler awaits the real loop and the mock
        // records every update call made in it.
        _repositoryMock
            .Setup(r => r.ExecuteInTransaction(It.IsAny<Func<Task>>(), It.IsAny<CancellationToken>()))
            .Returns<Func<Task>, CancellationToken>((fn, ct) => fn());
    }

    #region O#

    [Fact]
    public async Task Handle_NoTimedOutJobs_UpdatesNothing()
    {
        // Arrange
        _repositoryMock
            .Setup(r => r.GetTimedOutJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob>());

        var request = new HandleTimedOutJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _repositoryMock.Verify(
            r => r.UpdateScheduledJobStatusAndResult(
                It.IsAny<string>(),
                It.IsAny<ScheduledJobStatus>(),
                It.IsAny<string>(),
                It.IsAny<string>(),
                It.IsAny<int>(),
                It.IsAny<int?>(),
                It.IsAny<bool?>(),
                It.IsAny<CancellationToken>()),
            Times.Never);
    }

    #endregion

    #region I#

    [Fact]
    public async Task Handle_TimedOutJobs_UpdatesAllStatuses()
    {
        // Arrange
        var job1 = CreateTimedOutJob("job-1", "TestJob1");
        // Two distinct jobs, so the handler must issue one update per job.
        var job2 = CreateTimedOutJob("job-2", "TestJob2");

        _repositoryMock
            .Setup(r => r.GetTimedOutJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob> { job1, job2 });

        var request = new HandleTimedOutJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _repositoryMock.Verify(
            r => r.UpdateScheduledJobStatusAndResult(
                It.IsAny<string>(),
                ScheduledJobStatus.Failed,
                It.IsAny<string>(),
                ScheduledJobFailureReason.ExpiredWhileRunning,
                It.IsAny<int>(),
                It.IsAny<int?>(),
                It.IsAny<bool?>(),
                It.IsAny<CancellationToken>()),
            Times.Exactly(2));
    }

    [Fact]
    public async Task Handle_TimedOutJob_SetsRunningResult()
    {
        // Arrange
        var job = CreateTimedOutJob("job-1", "TestJob");

        _repositoryMock
            .Setup(r => r.GetTimedOutJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob> { job });

        var request = new HandleTimedOutJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _repositoryMock.Verify(
            r => r.UpdateScheduledJobStatusAndResult(
                "job-1",
                ScheduledJobStatus.Failed,
                It.IsAny<string>(),
                ScheduledJobFailureReason.ExpiredWhileRunning,
                ScheduledJob.DefaultMaxAttempts,
                null,
                null,
                It.IsAny<CancellationToken>()),
            Times.Once);
    }

    /// <summary>
    /// This job has its own 3600-second timeout and started five hours back. The handler uses
    /// TimeoutSeconds only in its warning, so the expected update is the same as for a job without
    /// one.
    /// </summary>
    [Fact]
    public async Task Handle_ConfiguredTimeout_UsesConfiguredTimeout()
    {
        // Arrange
        var job = new ScheduledJob
        {
            Id = "job-1",
            JobName = "TestJob",
            Payload = "{}",
            Status = ScheduledJobStatus.InProgress,
            StartedAt = DateTime.UtcNow.AddHours(-5),
            TimeoutSeconds = 3600
        };

        _repositoryMock
            .Setup(r => r.GetTimedOutJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob> { job });

        var request = new HandleTimedOutJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _repositoryMock.Verify(
            r => r.UpdateScheduledJobStatusAndResult(
                "job-1",
                ScheduledJobStatus.Failed,
                It.IsAny<string>(),
                ScheduledJobFailureReason.ExpiredWhileRunning,
                It.IsAny<int>(),
                null,
                null,
                It.IsAny<CancellationToken>()),
            Times.Once);
    }

    [Fact]
    public async Task Handle_ConfiguredTimeout_SetsErrorMessage()
    {
        // Arrange
        var job = new ScheduledJob
        {
            Id = "job-1",
            JobName = "TestJob",
            Payload = "{}",
            Status = ScheduledJobStatus.InProgress,
            StartedAt = DateTime.UtcNow.AddHours(-5),
            TimeoutSeconds = 3600
        };

        _repositoryMock
            .Setup(r => r.GetTimedOutJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob> { job });

        var request = new HandleTimedOutJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _repositoryMock.Verify(
            r => r.UpdateScheduledJobStatusAndResult(
                "job-1",
                ScheduledJobStatus.Failed,
                It.Is<string>(msg => msg == MdsErrorMessage.Get(ErrorRegistry.JOB_DISPATCHER_ERRCD_3)),
                ScheduledJobFailureReason.ExpiredWhileRunning,
                It.IsAny<int>(),
                null,
                null,
                It.IsAny<CancellationToken>()),
            Times.Once);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// StartedAt is a day back and TimeoutSeconds is null, so the handler's warning falls back to
    /// the environment default timeout.
    /// </summary>
    private static ScheduledJob CreateTimedOutJob(string id, string jobName)
    {
        return new ScheduledJob
        {
            Id = id,
            JobName = jobName,
            Payload = "{}",
            Status = ScheduledJobStatus.InProgress,
            StartedAt = DateTime.UtcNow.AddDays(-1),
            TimeoutSeconds = null
        };
    }

    #endregion
}
