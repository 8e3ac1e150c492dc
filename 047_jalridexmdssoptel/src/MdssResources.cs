/*
 * Builds the OpenTelemetry resource for the service from environment variables and from the
 * namespace of the first caller outside telemetry and framework code, which it finds by walking
 * the current stack.
 */
using OpenTelemetry.Resources;
using System.Diagnostics;

namespace jalridex.mdss.optel;
internal static class MdssResources
{
    internal static string GetCallingNamespace()
    {
        var stackTrace = new StackTrace();
        var exclusionList = new List<string>
        {
            "jalridex.optel",
            "jalridex.mdss.optel",
            nameof(System),
            nameof(Microsoft)
        };

        // Index 0 is this method itself. A frame is skipped when its namespace starts with a
        // listed prefix, ignoring case, so for the chain Orders.Api → Microsoft DI →
        // jalridex.mdss.optel the result is "Orders.Api".
        for (int index = 1; index < stackTrace.FrameCount; index++)
        {
            var frame = stackTrace.GetFrame(index);
            var method = frame?.GetMethod();
            var declaringType = method?.DeclaringType;

            var namespaceName = declaringType?.Namespace;
            if (!string.IsNullOrEmpty(namespaceName) &&
                !exclusionList.Exists(ns => namespaceName.StartsWith(ns, StringComparison.OrdinalIgnoreCase)))
            {
                return namespaceName;
            }
        }

        return "UnknownService";
    }

    internal static ResourceBuilder GetResourceBuilder()
    {
        var serviceNamespace = GetCallingNamespace();

        var otelServiceNameEnv = Environment.GetEnvironmentVariable("OTEL_SERVICE_NAME");
        // A blank OTEL_SERVICE_NAME falls back to the calling namespace, while the "namespace"
        // attribute below always keeps that namespace.
        var serviceName = string.IsNullOrWhiteSpace(otelServiceNameEnv) ? serviceNamespace : otelServiceNameEnv;
        serviceName = NamingRules.EnsureValidServiceNameFormat(serviceName);

        // The same version string fills both service.version and the "version" attribute.
        var buildVersion = VersionFormatValidator.EnsureValidVersionFormat(Environment.GetEnvironmentVariable("BUILD_VERSION"));

        return ResourceBuilder.CreateDefault()
            .AddService(serviceName: serviceName, serviceVersion: buildVersion)
            .AddTelemetrySdk()
            .AddAttributes(
            [
                new KeyValuePair<string, object>(
                    "product.name", NamingRules.EnsureValidSdkNameFormat(Environment.GetEnvironmentVariable("PRODUCT_NAME_SHORT"))),
                new KeyValuePair<string, object>(
                    "namespace", serviceNamespace),
                new KeyValuePair<string, object>(
                    "version", buildVersion),
            ]);
    }
}
