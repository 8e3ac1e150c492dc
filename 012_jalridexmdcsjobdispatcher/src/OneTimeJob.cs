/*
 * Base for jobs that turn AutoReset off, making them one-shot.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.job.dispatcher;

internal abstract class OneTimeJob : Job
{
    protected override bool AutoReset => false;
}
