/*
 * Builds the HTTP request pipeline in a fixed order: the developer exception page and CORS in
 * Development or HSTS elsewhere, then session, request log context, Serilog request logging, error
 * handling, routing, tenant configuration, authentication and controller endpoints.
 */
using Serilog;

namespace jalridex.mdss.identity.service;

internal static class SetupMiddleware
{
    private const string FrontendDevelopmentUrl = "http://localhost:4200";

    public static WebApplication ConfigureMiddleware(this WebApplication app)
    {
        if (app.Environment.IsDevelopment())
        {
            Microsoft.IdentityModel.Logging.IdentityModelEventSource.ShowPII = true;
            app.UseDeveloperExceptionPage()
               .UseCors(builder => builder
                   .WithOrigins(FrontendDevelopmentUrl)
                   .AllowAnyMethod()
                   .AllowCredentials()
                   .AllowAnyHeader());
        }
        else
        {
            app.UseHsts();
        }

        app.UseSession();
        app.UseMiddleware<RequestLogContextMiddleware>()
            .UseSerilogRequestLogging()
            .UseMiddleware<ErrorHandlingMiddleware>()
            .UseRouting();
        // Tenant configuration runs after routing and before authentication.
        app.UseRequestTenantConfigurator();
        app.UseAuthentication();
        app.MapControllers();

        return app;
    }
}
