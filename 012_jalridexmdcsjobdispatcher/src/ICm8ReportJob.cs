namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Empty extension of IJob, naming the Cm8 report job type.
/// </summary>
internal interface ICm8ReportJob : IJob;
