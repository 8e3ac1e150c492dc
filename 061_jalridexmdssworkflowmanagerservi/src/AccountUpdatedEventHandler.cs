/*
 * Handles an account-updated bus event by opening a fresh DI scope, setting that scope's tenant
 * from the event, and sending the account id and account data to the mediator as an
 * AccountUpdatedNotificationCommand. A non-success result is logged as a warning. Any exception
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
/// Represents the event handler for the AccountUpdatedEvent event.
/// </summary>
internal sealed class AccountUpdatedEventHandler : IEventHandler<AccountUpdatedEvent>
{
	private readonly IServiceScopeFactory _serviceScopeFactory;

	/// <summary>
	/// Constructor for AccountUpdatedEventHandler
	/// </summary>
	/// <param name="serviceScopeFactory"></param>
	public AccountUpdatedEventHandler(IServiceScopeFactory serviceScopeFactory)
	{
		_serviceScopeFactory = serviceScopeFactory;
	}

	/// <inheritdoc/>
	public async Task Handle(AccountUpdatedEvent eventMessage, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		using var scope = _serviceScopeFactory.CreateScope();
		var serviceProvider = scope.ServiceProvider;
		var mediator = serviceProvider.GetRequiredService<IMediator>();
		// The tenant is set on this scope's provider before Send, because the command is handled
		// later within the same scope.
		serviceProvider.GetRequiredService<ITenantProvider>().SetTenantId(eventMessage.TenantId);

		try
		{
			var response = await mediator.Send(new AccountUpdatedNotificationCommand()
			{
				AccountId = eventMessage.AccountId,
				Account = eventMessage.Account,
			}, cancellationToken);

			if (response.Result != HandlerResponse.ResultType.Success)
			{
				Log.Warning("Failed to handle AccountUpdatedEvent for AccountId {AccountId}", eventMessage.AccountId);
			}
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			// OperationCanceledException fails the filter and propagates to the caller, so a
			// cancelled handling is not logged as an error here.
			Log.Error(ex, "Unable to process AccountUpdatedEvent for AccountId {AccountId}", eventMessage.AccountId);
		}
	}
}
