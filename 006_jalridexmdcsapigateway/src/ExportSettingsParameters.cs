/*
 * Three flags choosing which settings groups go into an export. They are internal and init-only
 * with no data contract, so they are set when the object is created.
 */
namespace jalridex.mdcs.api.gateway
{
    using System;

    public sealed class ExportSettingsParameters
    {
        internal Boolean ShouldExportLicense { get; init; }

        internal Boolean ShouldExportSmtpSettings { get; init; }

        internal Boolean ShouldExportEmailNotificationsSettings { get; init; }
    }
}
