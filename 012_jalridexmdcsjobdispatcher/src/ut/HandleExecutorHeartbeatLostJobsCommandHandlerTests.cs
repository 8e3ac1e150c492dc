/*
 * xUnit and Moq tests for the executor heartbeat handler together with HeartbeatCheckHelper, which
 * the handler calls directly. The constructor wires a cache factory that returns a mocked hash
 * service, and makes ExecuteInTransaction run its delegate at once. Each test therefore drives the
 * whole path from the repository query, through the cache checks, to the publish call. The cases
 * cover no in-progress jobs, a lost heartbeat, a live heartbeat, and a job already redispatched;
 * they differ by which cache keys report as present.
 */
using Moq;
using Xunit;
using jalridex.mdss.caching;

namespace jalridex.mdcs.job.dispatcher.ut;

public sealed class HandleExecutorHeartbeatLostJobsCommandHandlerTests
{
    private readonly Mock<IScheduledJobRepository> _repositoryMock;
    private readonly Mock<ICacheServiceFactory> _cacheServiceFactoryMock;
    /// <summary>
    /// The handler gets its cache service from the factory rather than by injection, so cache calls
    /// are verified on this mock.
    /// </summary>
    private readonly Mock<ICacheHashService> _cacheHashServiceMock;
    private readonly Mock<IEventBusService> _eventBusServiceMock;
    private readonly HandleExecutorHeartbeatLostJobsCommandHandler _handler;

    public HandleExecutorHeartbeatLostJobsCommandHandlerTests()
    {
        _repositoryMock = new Mock<IScheduledJobRepository>();
        _cacheServiceFactoryMock = new Mock<ICacheServiceFactory>();
        _cacheHashServiceMock = new Mock<ICacheHashService>();
        _eventBusServiceMock = new Mock<IEventBusService>();

        // Every CreateHashService call returns this same mock, so all cache checks land on one
        // object.
        _cacheServiceFactoryMock.Setup(f => f.CreateHashService()).Returns(_cacheHashServiceMock.Object);

        // Invokes the passed delegate in place of a real transaction, so the handler body runs and
        // its task is what Handle awaits.
        _repositoryMock
            .Setup(r => r.ExecuteInTransaction(It.IsAny<Func<Task>>(), It.IsAny<CancellationToken>()))
            .Returns<Func<Task>, CancellationToken>((fn, _) => fn());

        _handler = new HandleExecutorHeartbeatLostJobsCommandHandler(
            _repositoryMock.Object, _cacheServiceFactoryMock.Object, _eventBusServiceMock.Object);
    }

    #region O#

    [Fact]
    public async Task Handle_NoInProgressJobs_DoesNothing()
    {
        // Arrange
        _repositoryMock
            .Setup(r => r.GetInProgressNoTtlJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob>());

        var request = new HandleExecutorHeartbeatLostJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _cacheHashServiceMock.Verify(
            c => c.CacheItemKeyExists(It.IsAny<string>(), It.IsAny<CancellationToken>()),
            Times.Never);
    }

    #endregion

    #region I#

    [Fact]
    public async Task Handle_HeartbeatLost_RedispatchesJob()
    {
        // Arrange
        var job = CreateJobWithoutHeartbeat("job-1", "TestJob", "TestQueue");
        _repositoryMock
            .Setup(r => r.GetInProgressNoTtlJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob> { job });
        // Keys are the helper's prefixes followed by the job id, so these two setups match job-1
        // exactly.
        _cacheHashServiceMock
            .Setup(c => c.CacheItemKeyExists("executor_heartbeat:job-1", It.IsAny<CancellationToken>()))
            .ReturnsAsync(false);
        _cacheHashServiceMock
            .Setup(c => c.CacheItemKeyExists("executor_job_redispatched:job-1", It.IsAny<CancellationToken>()))
            .ReturnsAsync(false);

        var request = new HandleExecutorHeartbeatLostJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _eventBusServiceMock.Verify(
            e => e.PublishExecuteScheduledJobEvent(
                It.Is<jalridex.mdss.eventbus.common.ExecuteScheduledJobEvent>(ev => ev.JobId == "job-1" && ev.JobName == "TestJob"),
                "TestQueue",
                It.IsAny<CancellationToken>()),
            Times.Once);
    }

    [Fact]
    public async Task Handle_HeartbeatPresent_DoesNothing()
    {
        // Arrange
        var job = CreateJobWithoutHeartbeat();
        _repositoryMock
            .Setup(r => r.GetInProgressNoTtlJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob> { job });
        // With a heartbeat present the helper returns before checking the redispatch marker, so
        // the marker is not set up here.
        _cacheHashServiceMock
            .Setup(c => c.CacheItemKeyExists("executor_heartbeat:job-1", It.IsAny<CancellationToken>()))
            .ReturnsAsync(true);

        var request = new HandleExecutorHeartbeatLostJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _eventBusServiceMock.Verify(
            e => e.PublishExecuteScheduledJobEvent(It.IsAny<jalridex.mdss.eventbus.common.ExecuteScheduledJobEvent>(), It.IsAny<string>(), It.IsAny<CancellationToken>()),
            Times.Never);
    }

    [Fact]
    public async Task Handle_AlreadyRedispatched_DoesNotRedispatchAgain()
    {
        // Arrange
        var job = CreateJobWithoutHeartbeat();
        _repositoryMock
            .Setup(r => r.GetInProgressNoTtlJobs(It.IsAny<int>(), It.IsAny<CancellationToken>()))
            .ReturnsAsync(new List<ScheduledJob> { job });
        _cacheHashServiceMock
            .Setup(c => c.CacheItemKeyExists("executor_heartbeat:job-1", It.IsAny<CancellationToken>()))
            .ReturnsAsync(false);
        // The marker from an earlier redispatch is present, so the helper leaves the job waiting
        // for its executor.
        _cacheHashServiceMock
            .Setup(c => c.CacheItemKeyExists("executor_job_redispatched:job-1", It.IsAny<CancellationToken>()))
            .ReturnsAsync(true);

        var request = new HandleExecutorHeartbeatLostJobsCommandRequest();

        // Act
        await _handler.Handle(request, CancellationToken.None);

        // Assert
        _eventBusServiceMock.Verify(
            e => e.PublishExecuteScheduledJobEvent(It.IsAny<jalridex.mdss.eventbus.common.ExecuteScheduledJobEvent>(), It.IsAny<string>(), It.IsAny<CancellationToken>()),
            Times.Never);
        // Besides not publishing, the helper must not write the marker again.
        _cacheHashServiceMock.Verify(
            c => c.Set(
                "executor_job_redispatched:job-1",
                true,
                It.IsAny<CacheOptions>(),
                It.IsAny<CancellationToken>()),
            Times.Never);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds an in-progress job that started ten minutes ago with no timeout. The default id and
    /// queue match the cache keys and publish checks that the tests expect.
    /// </summary>
    private static ScheduledJob CreateJobWithoutHeartbeat(
        string id = "job-1",
        string jobName = "TestJob",
        string callbackQueue = "TestQueue")
    {
        return new ScheduledJob
        {
            Id = id,
            JobName = jobName,
            Payload = "{}",
            Status = ScheduledJobStatus.InProgress,
            NextRunAt = DateTime.UtcNow.AddMinutes(-10),
            StartedAt = DateTime.UtcNow.AddMinutes(-10),
            TimeoutSeconds = null,
            CallbackQueue = callbackQueue
        };
    }

    #endregion
}
