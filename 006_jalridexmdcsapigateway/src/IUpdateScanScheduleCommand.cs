/*
 * Defines a schedule-update command whose Execute takes no input besides cancellation and returns
 * a RestResponse describing the outcome.
 */
using MongoDB.Bson;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateScanScheduleCommand
    {
        Task<RestResponse> Execute(CancellationToken cancellationToken = new());
    }
}
