/*
 * When multi-tenancy is enabled, works out the request's tenant and stores its id in the tenant
 * provider before calling the rest of the pipeline. An authenticated user's TenantId claim comes
 * first. Failing that, an anonymous endpoint with a tenant_slug cookie has the slug looked up by
 * tenant name, and an unknown slug ends the request with 401. Requests with neither go on without
 * a tenant being set, and any error other than a cancellation gives 500.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Log = Serilog.Log;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal class RequestTenantConfiguratorMiddleware(RequestDelegate next)
{
    private readonly RequestDelegate _next = next ?? throw new ArgumentNullException(nameof(next));

    /// <summary>
    /// The tenant provider and repository are parameters of InvokeAsync, so ASP.NET Core resolves
    /// them from the request's services on each call rather than once at construction.
    /// </summary>
    public async Task InvokeAsync(HttpContext context, ITenantProvider tenantProvider, ITenantRepository tenantRepository)
    {
        try
        {
            // With multi-tenancy off, no tenant is resolved and the provider is left untouched.
            if (!EnvironmentVariable.MultiTenantEnabled)
            {
                await _next(context);
                return;
            }

            string? tenantId = null;
            
            // Try to get from authentication claims first (for authenticated requests)
            if (context.User?.Identity?.IsAuthenticated == true)
            {
                // An authenticated user with a missing or blank claim falls through to the cookie
                // check.
                var tenantClaim = context.User.FindFirstValue("TenantId");
                if (!string.IsNullOrWhiteSpace(tenantClaim))
                {
                    tenantId = tenantClaim;
                    Log.Debug("Tenant ID retrieved from user claims: {TenantId}", tenantId);
                    tenantProvider.SetTenantId(tenantId);
                    await _next(context);
                    return;
                }
            }
            
            // For anonymous endpoints, try to get tenant from cookie
            if (HasAllowAnonymousAttribute(context) && 
                context.Request.Cookies.TryGetValue("tenant_slug", out var tenantSlug) &&
                !string.IsNullOrWhiteSpace(tenantSlug))
            {
                Log.Debug("Tenant slug retrieved from cookie: {TenantSlug}", tenantSlug);
                // The slug must equal a tenant's name, for example a cookie value of "north" needs
                // a tenant named "north". The request's abort token cancels the lookup.
                var tenant = await tenantRepository.GetByName(tenantSlug, context.RequestAborted);
                if (tenant != null)
                {
                    tenantId = tenant.Id;
                    Log.Debug("Tenant ID resolved from slug: {TenantId}", tenantId);
                    tenantProvider.SetTenantId(tenantId);
                    await _next(context);
                    return;
                }
                
                Log.Debug("Tenant not found for slug: {TenantSlug}", tenantSlug);
                // Return unauthorized if tenant not found in DB
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync("Unauthorized");
                return;
            }
            
            // For requests with no tenant, allow to proceed
            await _next(context);
            return;
        }
        catch(Exception ex) when (ex is not OperationCanceledException)
        {
            // Exceptions from later middleware also land here, because _next is awaited inside the
            // try.
            Log.Error(ex, "Error configuring tenant context");
            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
            await context.Response.WriteAsync("Tenant Configuration service error");
        }
        
    }
    
    /// <summary>
    /// Checks the endpoint metadata for the IAllowAnonymous marker, then for the concrete
    /// attribute. With no endpoint, as when routing has not matched one, the request is not treated
    /// as anonymous.
    /// </summary>
    private static bool HasAllowAnonymousAttribute(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        if (endpoint == null)
        {
            return false;
        }

        var allowAnonymousAttribute = endpoint.Metadata.GetMetadata<Microsoft.AspNetCore.Authorization.IAllowAnonymous>();
        if (allowAnonymousAttribute != null)
        {
            return true;
        }

        // Also check for AllowAnonymousAttribute explicitly
        var allowAnonymousAttrib = endpoint.Metadata.GetMetadata<Microsoft.AspNetCore.Authorization.AllowAnonymousAttribute>();
        return allowAnonymousAttrib != null;
    }
}

[ExcludeFromCodeCoverage(Justification = "Pure DI/middleware registration glue.")]
internal static class RequestTenantConfiguratorMiddlewareExtensions
{    public static Microsoft.AspNetCore.Builder.IApplicationBuilder UseRequestTenantConfigurator(this Microsoft.AspNetCore.Builder.IApplicationBuilder builder)
    {
        // The position of this registration relative to authentication and routing decides whether
        // claims and endpoint metadata are available to the middleware.
        return builder.UseMiddleware<RequestTenantConfiguratorMiddleware>();
    }
}
