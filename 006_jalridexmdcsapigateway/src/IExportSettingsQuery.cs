/*
 * Defines a query that builds an ImportExportSettings object; Execute takes only cancellation, so
 * anything it exports comes from its construction.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.import.data;
using jalridex.mdcs.license.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IExportSettingsQuery
    {
        Task<ImportExportSettings> Execute(CancellationToken cancellationToken = default);
    }
}
