/*
 * Maps job interfaces to their implementations and resolves each job from dependency injection
 * inside its own new service scope. The job is handed out together with that scope in a ScopedJob,
 * so its scoped dependencies live until the holder disposes the scope. GetAll resolves every
 * registered job at once, and GetByType resolves a single job. JobFactory is a separate Quartz job
 * factory that resolves ScheduledScansJob for any fired trigger and disposes jobs when Quartz
 * returns them.
 */
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace jalridex.mdcs.job.dispatcher
{
    internal sealed class JobDispatcherJobsFactory : IJobDispatcherJobsFactory
    {
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// The map is built once in the constructor. Its keys are the types passed to the container
        /// when a job is resolved.
        /// </summary>
        private readonly IDictionary<Type, Type> _jobs;
        public JobDispatcherJobsFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _jobs = BuildJobList();
        }

        private static Dictionary<Type, Type> BuildJobList()
        {
            return new()
            {
                { typeof(IRtpPollingScanJob), typeof(RtpPollingScanJob) },
                { typeof(IDetectFinishedScansJob), typeof(DetectFinishedScansJob) },
                { typeof(IAuditLogsRetentionJob), typeof(AuditLogsRetentionJob) },
                { typeof(IReportsRetentionJob), typeof(ReportsRetentionJob) },
                { typeof(IRtpHistoryRetentionJob), typeof(RtpHistoryRetentionJob) },
                { typeof(IResetStuckProcessesJob), typeof(ResetStuckProcessesJob) },
                { typeof(ITokenValidatorJob), typeof(TokenValidatorJob) },
                { typeof(IReprocessFailedObjectsJob), typeof(ReprocessFailedObjectsJob) },
                { typeof(ILicenseValidateJob), typeof(LicenseValidateJob) },
                { typeof(IDetectFinishedDiscoveryJob), typeof(DetectFinishedDiscoveryJob) },
                { typeof(IDetectFinishedRtpDiscoveryJob), typeof(DetectFinishedRtpDiscoveryJob) },
                { typeof(IStatisticsJob), typeof(StatisticsJob) },
                { typeof(IWorkflowStatisticsJob), typeof(WorkflowStatisticsJob) },
                { typeof(IRefreshWorkflowsTechnologiesJob), typeof(RefreshWorkflowsTechnologiesJob) },
                { typeof(IStatisticsRetroactiveJob), typeof(StatisticsRetroactiveJob) },
                { typeof(ICm10HeartbeatJob), typeof(Cm10HeartbeatJob) },
                { typeof(ICm10ReportJob), typeof(Cm10ReportJob) },
                { typeof(ICm8SyncConfigJob), typeof(Cm8SyncConfigJob) },
                { typeof(ICm8ReportJob), typeof(Cm8ReportJob) },
                { typeof(IScanInstanceHealthStatusJob), typeof(ScanInstanceHealthStatusJob) },
                { typeof(IAutodiscoveryAccountItemsJob), typeof(AutodiscoveryAccountItemsJob) },
                { typeof(IWorkflowRulesJob), typeof(WorkflowRulesJob) },
                { typeof(IDeleteEmptyFoldersJob), typeof(DeleteEmptyFoldersJob) },
                { typeof(IGraphSubscriptionJob), typeof(GraphSubscriptionJob) },
                { typeof(IReEncryptionSagaCleanupJob), typeof(ReEncryptionSagaCleanupJob) },
                { typeof(IDatabasePartitioningJob), typeof(DatabasePartitioningJob) },
                { typeof(IThrottleQueueInterrogationJob), typeof(ThrottleQueueInterrogationJob) },
            };
        }

        /// <summary>
        /// Throws ArgumentException before creating any scope when the type does not implement
        /// IJob. Otherwise the job is resolved from the new scope's provider, and
        /// GetRequiredService throws if the type is not registered.
        /// </summary>
        private ScopedJob<T> CreateJob<T>(Type jobType)
        {
            if (!typeof(IJob).IsAssignableFrom(jobType))
            {
                throw new ArgumentException($"Type {jobType.Name} does not implement IJob interface", nameof(jobType));
            }

            // The scope is not disposed here. It travels with the job, and disposing it becomes
            // the duty of whoever holds the ScopedJob.
            var serviceScope = _serviceProvider.CreateScope();

            return new ScopedJob<T>
            {
                Job = (T)serviceScope.ServiceProvider.GetRequiredService(jobType),
                Scope = serviceScope
            };
        }


        /// <summary>
        /// Each call creates a new scope and job instance for every entry in the map. All of these
        /// scopes must be disposed by the caller.
        /// </summary>
        public IDictionary<Type, ScopedJob<IJob>> GetAll()
        {
            return _jobs.Select(j => (j.Key, CreateJob<IJob>(j.Key))).ToDictionary();
        }

        /// <summary>
        /// The IJob constraint is checked at compile time, and CreateJob checks it again at run
        /// time.
        /// </summary>
        public ScopedJob<T> GetByType<T>() where T : IJob
        {
            return CreateJob<T>(typeof(T));
        }
    }

    /// <summary>
    /// Pairs a resolved job with the scope it came from, so the job and its scoped dependencies can
    /// be released together.
    /// </summary>
    internal class ScopedJob<T>
    {
        internal required T Job { get; init; }
        internal required IServiceScope Scope { get; init; }
    }

    internal sealed class JobFactory : IJobFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public JobFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// The trigger bundle and the scheduler are not consulted, so every trigger fired through
        /// this factory gets a ScheduledScansJob. If that job is not registered, an
        /// ArgumentNullException is thrown.
        /// </summary>
        public Quartz.IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            return _serviceProvider.GetService<ScheduledScansJob>() ??
                throw new ArgumentNullException("ScheduledScansJob"); // Create a new instance of the job
        }

        /// <summary>
        /// Jobs that implement IDisposable are disposed once Quartz hands them back, and other jobs
        /// are left as they are.
        /// </summary>
        public void ReturnJob(Quartz.IJob job)
        {
            (job as IDisposable)?.Dispose();
        }
    }
}
