/*
 * Action filter that, after the decorated controller action runs, counts one call of the service
 * named in the constructor through the request's IMetricsService.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.optel;
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class RecordMethodAttribute(string serviceName) : ActionFilterAttribute
{
    private readonly string _serviceName = serviceName;

    public override void OnActionExecuted(ActionExecutedContext context)
    {
        // Throws if IMetricsService is not registered in the request's services.
        IMetricsService metricsService = context.HttpContext.RequestServices.GetRequiredService<IMetricsService>();

        metricsService.RecordService(serviceName: _serviceName);

        base.OnActionExecuted(context);
    }
}
