/*
 * Handles a storage-updated bus event by opening a fresh DI scope, setting that scope's tenant
 * from the event, and sending the storage id and storage data to the mediator as a
 * StorageUpdatedNotificationCommand. A non-success result is logged as a warning. Any exception
 * other than cancellation is logged as an error, so failures are not rethrown to the event bus.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Serilog;


namespace jalridex.mdss.workflowmanager.service;


/// <summary>
/// Represents the event handler for the StorageUpdatedEvent event.
/// </summary>
internal sealed class StorageUpdatedEventHandler : IEventHandler<StorageUpdatedEvent>
{
	private readonly IServiceScopeFactory _serviceScopeFactory;

	/// <summary>
	/// Constructor for the StorageUpdatedEventHandler
	/// </summary>
	/// <param name="serviceScopeFactory"></param>
	public StorageUpdatedEventHandler(IServiceScopeFactory serviceScopeFactory)
	{
		_serviceScopeFactory = serviceScopeFactory;
	}

	/// <inheritdoc/>
	public async Task Handle(StorageUpdatedEvent eventMessage, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		using var scope = _serviceScopeFactory.CreateScope();
		var serviceProvider = scope.ServiceProvider;
		var mediator = serviceProvider.GetRequiredService<IMediator>();
		// The tenant must be set before Send, since the command runs inside this same scope and
		// resolves its services from it.
		serviceProvider.GetRequiredService<ITenantProvider>().SetTenantId(eventMessage.TenantId);

		try
		{
			var response = await mediator.Send(new StorageUpdatedNotificationCommand()
			{
				StorageId = eventMessage.StorageId,
				Storage = eventMessage.Storage,
			}, cancellationToken);

			if (response.Result != HandlerResponse.ResultType.Success)
			{
				Log.Warning("Failed to handle StorageUpdatedEvent for StorageId {StorageId}", eventMessage.StorageId);
			}
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			// Cancellation exceptions skip this filter and propagate, so only real failures are
			// logged.
			Log.Error(ex, "Unable to process StorageUpdatedEvent for StorageId {StorageId}", eventMessage.StorageId);
		}
	}
}
