/*
 * Bundles one complete configuration set into a single object: collections of scan pools, scan
 * instances, workflows, storages, external loggers and users, plus single SMTP, notification,
 * license and retention settings.
 */
using Microsoft.AspNetCore.Http;
using jalridex.mdcs.license.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace jalridex.mdss.ocm
{
    [Serializable]
    public sealed class OcmConfigs
    {
        /// <summary>
        /// All properties are init-only, so they are fixed once the object initializer ends; a
        /// collection that is not assigned stays null, not empty.
        /// </summary>
        public IEnumerable<ScanPoolDto> ScanPools { get; init; }
        public IEnumerable<ScanInstanceDto> ScanInstances { get; init; }
        public IEnumerable<WorkflowVPackDto> Workflows { get; init; }
        public IEnumerable<StorageVPackDto> Storages { get; init; }
        public SmtpVPackDto SmtpSettings { get; init; }
        public NotificationsConfigDto NotificationsSettings { get; init; }
        public LicenseDto LicenseSettings { get; init; }
        public RetentionConfigDto RetentionSettings { get; init; }
        public IEnumerable<ExternalLoggerConfigDto> ExternalLoggers { get; init; }
        public IEnumerable<UserDto> Users { get; init; }
    }
}
