/*
 * Declares subscriptions to event bus events. Each one takes an asynchronous callback that
 * receives the typed event and a cancellation token. Six of the callbacks return a plain Task. The
 * test SMTP subscription is RPC-style, so its callback has to produce a reply value. Callers
 * register their handlers through these methods and get no event data back from the subscribe call
 * itself.
 */
using System;
using jalridex.mdss.eventbus;
using jalridex.mdss.remediations.service;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.notification.service
{
    public interface IEventBusService
    {
        Task SubscribeToScanCompletedEvent(Func<ReportGeneratedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

        Task SubscribeToNewUserEvent(Func<NewUserEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

        Task SubscribeToUpdateUserEvent(Func<UpdatedUserEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

        Task SubscribeToResetPasswordEvent(Func<ResetPasswordEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

        Task SubscribeToResetPasswordCompletedEvent(Func<ResetPasswordCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

        Task SubscribeToObjectPostProcessedEvent(Func<ObjectPostProcessedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

        /// <summary>
        /// This callback must return an RpcResponse, which serves as the reply to the test SMTP
        /// request.
        /// </summary>
        Task SubscribeRpcToTestSmtpEvent(Func<TestSmtpRpcEvent, CancellationToken, Task<jalridex.mdss.eventbus.common.RpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    }
}
