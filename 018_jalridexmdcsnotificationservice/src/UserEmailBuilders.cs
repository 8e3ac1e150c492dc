/*
 * Template builders for user-account mails. A base class adds the current-year field, the logo and
 * user icons, and error wrapping, while each subclass names its template and supplies fields taken
 * from its event. Reset and login links are built by appending a path to the host name.
 */
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using MimeKit;

namespace jalridex.mdcs.notification.service;

/// <summary>Builds a user-account mail from the fields the event carries.</summary>
internal abstract class UserEmailBuilder : EmailBuilderService
{
    private readonly IEmailTemplateBuilder _emailTemplateBuilder;
    private readonly string _templateName;

    protected UserEmailBuilder(IEmailTemplateBuilder emailTemplateBuilder, string templateName)
    {
        _emailTemplateBuilder = emailTemplateBuilder ?? throw new ArgumentNullException(nameof(emailTemplateBuilder));
        _templateName = templateName;
    }

    /// <summary>
    /// Subclasses cast the message to their own event type. Because this runs before the try block,
    /// a mismatch escapes CreateEmailTemplate as InvalidCastException and is not wrapped.
    /// </summary>
    protected abstract IEnumerable<MergeField> GenerateMergeFields(EventBusInternalMessage eventBusInternalMessage, string hostName);

    protected override Task<MimeEntity> CreateEmailTemplate(EventBusInternalMessage eventBusInternalMessage, string hostName, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // CurrentYear always comes first. Prepend is lazy, so the combined sequence is enumerated
        // only inside the template builder.
        var mergeFields = GenerateMergeFields(eventBusInternalMessage, hostName).Prepend(MergeFieldFactory.CurrentYear());
        try
        {
            // The template builder is synchronous, so its result is wrapped with Task.FromResult.
            // Any failure becomes FailedToCreateEmailTemplateException carrying the original
            // message only.
            return Task.FromResult(_emailTemplateBuilder.CreateEmailTemplate(_templateName, mergeFields,
                new List<MergeField> { MergeFieldIconFactory.Logo, MergeFieldIconFactory.User }));
        }
        catch (Exception ex)
        {
            throw new FailedToCreateEmailTemplateException(ex.Message);
        }
    }
}

internal sealed class ResetPasswordEmailBuilder : UserEmailBuilder
{
    internal ResetPasswordEmailBuilder(IEmailTemplateBuilder emailTemplateBuilder) : base(emailTemplateBuilder, "ResetPassword") { }

    protected override IEnumerable<MergeField> GenerateMergeFields(EventBusInternalMessage eventBusInternalMessage, string hostName)
    {
        var resetPasswordEvent = (ResetPasswordEvent)eventBusInternalMessage;
        // The token is escaped for the query string, so a "+" becomes %2B, and a null SecureToken
        // leaves the token parameter empty.
        return new[] { MergeFieldFactory.UserUrl($"{hostName}/reset-password?token={Uri.EscapeDataString(resetPasswordEvent.SecureToken ?? string.Empty)}") };
    }
}

internal sealed class ResetPasswordCompletedEmailBuilder : UserEmailBuilder
{
    internal ResetPasswordCompletedEmailBuilder(IEmailTemplateBuilder emailTemplateBuilder) : base(emailTemplateBuilder, "ResetPasswordCompleted") { }

    /// <summary>
    /// Uses no data from the event; the only field is a link to the login page.
    /// </summary>
    protected override IEnumerable<MergeField> GenerateMergeFields(EventBusInternalMessage eventBusInternalMessage, string hostName) =>
        new[] { MergeFieldFactory.UserUrl($"{hostName}/login") };
}

internal sealed class UpdatedUserEmailBuilder : UserEmailBuilder
{
    internal UpdatedUserEmailBuilder(IEmailTemplateBuilder emailTemplateBuilder) : base(emailTemplateBuilder, "UpdatedUser") { }

    protected override IEnumerable<MergeField> GenerateMergeFields(EventBusInternalMessage eventBusInternalMessage, string hostName)
    {
        var updatedUserEvent = (UpdatedUserEvent)eventBusInternalMessage;
        return new[]
        {
            MergeFieldFactory.UserUserName(updatedUserEvent.Username),
            new MergeField("ChangedProperty", updatedUserEvent.ChangedProperty),
            MergeFieldFactory.UserUrl($"{hostName}/login")
        };
    }
}
