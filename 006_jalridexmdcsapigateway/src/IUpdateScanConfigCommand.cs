/*
 * Defines a scan-configuration update command whose Execute takes no input besides cancellation
 * and returns an UpdateScanConfigDto describing the outcome.
 */
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Exception = System.Exception;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateScanConfigCommand
    {
        Task<UpdateScanConfigDto> Execute(CancellationToken cancellationToken = new());
    }
}
