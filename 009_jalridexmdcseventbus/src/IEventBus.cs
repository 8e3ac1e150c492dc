/*
 * Contract for the message bus. It covers one-way publish and subscribe, plus request-reply RPC,
 * with each call addressed by an EventBusOptions value such as those from Events.GetOptions.
 * Messages must derive from EventBusInternalMessage, and RPC replies from RpcResponse. The bus is
 * IDisposable, so its owner ends its use with Dispose.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace jalridex.mdcs.eventbus
{
	public interface IEventBus : IDisposable
	{
		Task Publish<T>(T message, EventBusOptions options, CancellationToken cancellationToken = default) where T : EventBusInternalMessage;

		Task Subscribe<T>(EventBusOptions options, Func<T, CancellationToken, Task> function, CancellationToken cancellationToken = default) where T : EventBusInternalMessage;

		/// <summary>
		/// TResponse must also have a parameterless constructor, a constraint SubscribeRpc does not
		/// impose on its reply type.
		/// </summary>
		Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, EventBusOptions options, CancellationToken cancellationToken = default) where TResponse : RpcResponse, new();

		Task SubscribeRpc<TMessage, TResponse>(EventBusOptions options, Func<TMessage, CancellationToken, Task<TResponse>> callbackFunction, CancellationToken cancellationToken = default)
			where TMessage : EventBusInternalMessage
			where TResponse : RpcResponse;
    }
}
