/*
 * Builds a new Smtp configuration by merging an update request onto the stored one, where every
 * field left null in the request keeps its old value. Credentials are handled separately. A
 * non-null username replaces the old one. A non-null password is either cleared when blank, or
 * base64-decoded to UTF-8 text and encrypted with an AES instance from the injected factory.
 * Nothing is stored here; the merged object is only returned in the response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal class CreateSmtpConfigCommandHandler : IRequestHandler<CreateSmtpConfigCommandRequest, CreateSmtpConfigCommandResponse>
{
    private readonly IManagedAesFactory _managedAesFactory;

    public CreateSmtpConfigCommandHandler(IManagedAesFactory managedAesFactory)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
    }

    public Task<CreateSmtpConfigCommandResponse> Handle(CreateSmtpConfigCommandRequest request, CancellationToken cancellationToken)
    {
        UpdateSmtpConfigCommandRequest updateParameter = request.UpdateSmtpConfigCommandRequest;
        
        Smtp oldSmtp = request.OldSmtp;

        // Defaults come from the stored config, so an omitted credential survives the merge
        // unchanged.
        string username = oldSmtp.Username;
        string password = oldSmtp.Password;

        if (IsUsernameSentAsParameter(updateParameter))
        {
            username = updateParameter.Username;
        }

        if (IsPasswordSentAsParameter(updateParameter))
        {
            // Example: Password "" or "  " stores an empty string and so clears it, while null
            // keeps the old encrypted value; non-blank text that is not valid base64 makes
            // Convert.FromBase64String throw FormatException.
            password = updateParameter.Password.IsNullOrWhiteSpace() ? string.Empty : GetEncryptedPassword(updateParameter.Password);
        }
        
        var smtp = CreateSmtp(updateParameter, oldSmtp, password, username);

        return Task.FromResult(new CreateSmtpConfigCommandResponse() { NewSmtp = smtp });
    }

    private string GetEncryptedPassword(string newPassword)
    {
        // A new AES instance is created for every call; the decoded plain text is what gets
        // encrypted, not the incoming base64.
        return _managedAesFactory.CreateManagedAes().EncryptUtf8ToBase64(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(newPassword)));
    }

    /// <summary>
    /// Null-coalescing means a request cannot reset a field to null. Example: Port null with old
    /// Port 587 gives 587, while Port 25 gives 25.
    /// </summary>
    private static Smtp CreateSmtp(UpdateSmtpConfigCommandRequest parameters, Smtp oldSmtp, string password, string username)
    {
        return new Smtp()
        {
            Host = parameters.Host ?? oldSmtp.Host,
            Port = parameters.Port ?? oldSmtp.Port,
            BaseUrl = parameters.BaseUrl ?? oldSmtp.BaseUrl,
            SenderAddress = parameters.SenderAddress ?? oldSmtp.SenderAddress,
            SenderName = parameters.SenderName ?? oldSmtp.SenderName,
            Domain = parameters.Domain ?? oldSmtp.Domain,
            Username = username,
            Password = password,
            SecureSocketOption = parameters.SecureSocketOption ?? oldSmtp.SecureSocketOption,
            IgnoreCertWarnings = parameters.IgnoreCertWarnings ?? oldSmtp.IgnoreCertWarnings,
            IsSmtpEnabled = parameters.IsSmtpEnabled ?? oldSmtp.IsSmtpEnabled,
        };
    }

    private static bool IsUsernameSentAsParameter(UpdateSmtpConfigCommandRequest parameters)
    {
        // Only null counts as absent, so an empty-string username does replace the old one.
        return parameters.Username != null;
    }

    private static bool IsPasswordSentAsParameter(UpdateSmtpConfigCommandRequest parameters)
    {
        return parameters.Password != null;
    }
}
