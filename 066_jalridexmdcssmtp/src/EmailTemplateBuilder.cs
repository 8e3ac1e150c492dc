/*
 * Produces the MIME body for templated mails. The text fields fill either an HTML file or a
 * generated table, and the image fields are then attached as linked resources through MimeKit's
 * BodyBuilder.
 */
using System.Net;
using System.Text;
using MimeKit;

namespace jalridex.mdcs.smtp;

public interface IEmailTemplateBuilder
{
    MimeEntity CreateEmailTemplate(string templateName, IEnumerable<MergeField> mergeFields, IEnumerable<MergeField> imageMergeFields);
}

/// <summary>
/// Reads <c>Templates/{templateName}.html</c> beside the program and replaces each <c>{{Name}}</c>;
/// without that file it lays the fields out as a plain HTML table. Image fields whose file exists are
/// embedded and can be referenced as <c>cid:{Name}</c>.
/// </summary>
public sealed class EmailTemplateBuilder : IEmailTemplateBuilder
{
    private readonly string _templatesDirectory;

    public EmailTemplateBuilder(string? templatesDirectory = null) =>
        _templatesDirectory = templatesDirectory ?? Path.Combine(AppContext.BaseDirectory, "Templates");

    public MimeEntity CreateEmailTemplate(string templateName, IEnumerable<MergeField> mergeFields, IEnumerable<MergeField> imageMergeFields)
    {
        var fields = mergeFields.ToList();
        var templatePath = Path.Combine(_templatesDirectory, templateName + ".html");
        string html;
        if (File.Exists(templatePath))
        {
            html = File.ReadAllText(templatePath);
            foreach (var field in fields)
            {
                // Values are HTML-encoded and null becomes empty, so a<b shows as literal text. A
                // placeholder with no matching field stays in the output unchanged.
                html = html.Replace("{{" + field.Name + "}}", WebUtility.HtmlEncode(field.Value ?? string.Empty));
            }
        }
        else
        {
            var sb = new StringBuilder($"<html><body><h2>{WebUtility.HtmlEncode(templateName)}</h2><table>");
            foreach (var field in fields)
            {
                // Names and values are both encoded, so they appear in the table as literal text.
                sb.Append($"<tr><td>{WebUtility.HtmlEncode(field.Name)}</td><td>{WebUtility.HtmlEncode(field.Value ?? string.Empty)}</td></tr>");
            }
            html = sb.Append("</table></body></html>").ToString();
        }

        var builder = new BodyBuilder { HtmlBody = html };
        // An image whose Value is not an existing file path is skipped without error. A template
        // that refers to its cid then has nothing to show.
        foreach (var image in imageMergeFields.Where(i => File.Exists(i.Value)))
        {
            builder.LinkedResources.Add(image.Value).ContentId = image.Name;
        }
        return builder.ToMessageBody();
    }
}
