/*
 * Treats both "dev" and "Development" as development environment names, compared case-sensitively.
 */
using Microsoft.Extensions.Hosting;

namespace jalridex.mdss.caching;

public static class HostingEnvExt
{
   public static bool IsDev(this IHostEnvironment env)
   {
      return string.Equals(env.EnvironmentName, "dev") ||
             string.Equals(env.EnvironmentName, "Development");
   }
}
