using Microsoft.AspNetCore.Authorization;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Starts the Startup wiring, plus the newer policy names and the single sign-on handlers that
    /// SsoController and ConfigurationController use.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var startup = new Startup(builder.Configuration);
            startup.ConfigureServices(builder.Services);
            builder.Services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(jalridex.mdss.singlesignon.GetSsoConfigQueryRequest).Assembly));
            builder.Services.AddSingleton<IAuthorizationHandler, LocalOrSsoAdministratorRoleAuthorizationHandler>();
            builder.Services.AddSingleton<IAuthorizationHandler, LocalOrSsoReadOnlyAdministratorRoleAuthorizationHandler>();
            builder.Services.AddSingleton<IAuthorizationHandler, SsoReadOnlyAdministratorRoleAuthorizationHandler>();
            builder.Services.AddAuthorization(options =>
            {
                options.AddPolicy("HasLocalAdministrativePrivileges", policy => policy.Requirements.Add(new AdministratorRoleRequirement()));
                options.AddPolicy("HasLocalOrSsoAdministrativePrivileges", policy => policy.Requirements.Add(new LocalOrSsoAdministratorRoleRequirement()));
                options.AddPolicy("HasLocalOrSsoReadOnlyPrivileges", policy => policy.Requirements.Add(new LocalOrSsoReadOnlyAdministratorRoleRequirement()));
                options.AddPolicy("HasSsoReadOnlyPrivileges", policy => policy.Requirements.Add(new SsoReadOnlyAdministratorRoleRequirement()));
            });

            var app = builder.Build();
            startup.Configure(app, app.Environment);
            await app.RunAsync();
        }
    }
}
