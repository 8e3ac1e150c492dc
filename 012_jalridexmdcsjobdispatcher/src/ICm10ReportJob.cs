namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Empty extension of IJob, naming the Cm10 report job type.
/// </summary>
internal interface ICm10ReportJob : IJob;
