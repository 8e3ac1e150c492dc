/*
 * Hands out ScopedJob-wrapped jobs: all of them keyed by Type, or one by type.
 */
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.job.dispatcher;

internal interface IJobDispatcherJobsFactory
{
    IDictionary<Type, ScopedJob<IJob>> GetAll();
    ScopedJob<T> GetByType<T>() where T: IJob;
}
