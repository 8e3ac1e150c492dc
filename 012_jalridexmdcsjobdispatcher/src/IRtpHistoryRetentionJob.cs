/*
 * Empty marker interface: IRtpHistoryRetentionJob adds no members and gives this job its own IJob
 * type.
 */
namespace jalridex.mdcs.job.dispatcher;

internal interface IRtpHistoryRetentionJob : IJob;
