using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Event broadcast for registering a new scheduled job in the system schedule.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class AddScheduledJobEvent : EventBusInternalMessage
{
    /// <summary>
    /// The name of the service that is requesting to add the scheduled job. This is used for logging and monitoring purposes to identify which service is responsible for the job.
    /// </summary>
    public required string CallerServiceName { get; set; }

    /// <summary>
    /// The unique name of the job. This is used to identify the job in the system schedule, and must be unique across all jobs. If a job with the same name already exists, it will be overwritten by this new job registration.
    /// </summary>
    public required string JobName { get; set; }

    /// <summary>
    /// The payload for the job, which can contain any information needed for the job's execution.
    /// When the job is executed, this payload will be included in the ExecuteScheduledJobEvent that is published to the executor service, allowing the executor to access the necessary information to perform the job's task.
    /// </summary>
    public required string Payload { get; set; }    
    /// <summary>
    /// The queue name that the executor service should use to publish the ScheduledJobCompletionEvent when the job execution is complete.
    ///  This allows the scheduler to know when a job has finished executing, and can be used for monitoring and tracking purposes.
    ///  The executor service will publish its completion status to this queue at the end of each job execution, allowing the scheduler to receive notifications of job completions.
    /// </summary>
    public required string CallbackQueue { get; set; }

    /// <summary>
    /// The maximum number of times the job should be retried if it fails during execution.
    /// If the job fails, the scheduler will check this value to determine whether to retry the job, and how many attempts have been made so far.
    /// </summary>
    public int MaxRetries { get; set; }

    /// <summary>
    /// The time-to-live (TTL) for the job in seconds. This determines how long the job should remain in the schedule before it is considered expired and removed.
    /// This allows partially executed jobs to be removed from the schedule if they are not completed within a reasonable time frame.
    /// The default value is 0, which means the job has no expiration and will remain in the schedule until it is executed and removed.
    /// This can be used to prevent jobs from remaining in the schedule indefinitely if they fail to execute for any reason.    
    /// </summary>
    public int TtlSeconds { get; set; }

    /// <summary>
    /// Indicates whether the job is a singleton job, meaning that only one instance of the job should be allowed to run at a time.
    /// If a singleton job is already running and a new job with the same name is added, the new job will not be allowed to start until the currently running job has completed.
    /// This is useful for jobs that should not be run concurrently, such as data processing jobs that modify shared resources.
    /// </summary>
    public bool IsSingleton { get; set; }
}
