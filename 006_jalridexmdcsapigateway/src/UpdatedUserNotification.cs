using MediatR;


namespace jalridex.mdcs.api.gateway
{
    internal sealed class UpdatedUserNotification : INotification
    {
        public string UserId { get; init; }

        public string UserName { get; init; }

        public UpdatedUserProperty UpdatedUserProperty { get; init; }

        /// <summary>
        /// The address to which the notice about the change is sent.
        /// </summary>
        public string EmailAddressToUse { get; init; }
    }
}
