/*
 * Unenrollment result carrying only HandlerResponse's result, key and message.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.ocm;

public sealed class UnEnrollmentPipelineCommandResponse : HandlerResponse;
