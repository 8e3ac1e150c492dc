/*
 * Action filter that reports one user-became-active event to IMetricsService after each run of the
 * decorated action.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.optel;
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class UserBecomesActiveAttribute : ActionFilterAttribute
{
    public override void OnActionExecuted(ActionExecutedContext context)
    {
        IMetricsService metricsService = context.HttpContext.RequestServices.GetRequiredService<IMetricsService>();

        // OnActionExecuted also runs when the action threw, so the event is recorded in that case
        // too.
        metricsService.UserBecameActive();

        base.OnActionExecuted(context);
    }
}
