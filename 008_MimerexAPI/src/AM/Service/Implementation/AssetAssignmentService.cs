/*
 * Reads asset assignment and asset check settings and localized confirmation and
 * return-notification texts through the repository, and sends HTML mail through the mail queue.
 * SendMessage strips scripts and wraps the text in an HTML page via AddHtmlTags. It then queues
 * the message once for each batch of at most 400 Bcc recipients produced by DivideByNumber.
 * ReplaceMyAsset and AddHtmlTags read the web app URL and the HTML style from the property
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AM.Repository;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using AssetSettings = Mimerex.API.AM.Model.AssetSettings;
using Mimerex.API.Utils;
using Rebex.Mail;
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Service.Implementation.MailContent.MarkDownTemplates;

namespace Mimerex.API.AM.Service.Implementation;

#region iface

internal interface IAssetAssignmentService
{
    Task<AssetAssignmentSettings> GetSettingsAsync(CancellationToken cancellationToken);
    Task<AssetCheckSettings> GetAssetCheckSettingsAsync(CancellationToken cancellationToken);
    Task<bool> AllDefaultNotificationsUsedAsync(CancellationToken cancellationToken);

    Task<AssetSettings.MessageModel> GetLocalizedUserConfirmMessageAsync(int localeId, CancellationToken cancellationToken);
    Task<AssetSettings.MessageModel> GetLocalizedAutoSendMessageAsync(int localeId, CancellationToken cancellationToken);

    void SendMessage(string from, string subject, string text, List<string> bcc, List<Attachment> attachments = null);
    string ReplaceMyAsset(string text, string myAsset);
}

#endregion

#region impl

internal class AssetAssignmentService(
    IAssetAssignmentRepository assetAssignmentRepository, 
    IPersonService personService, 
    ISettingsAmService settingsAmService, 
    IMailQueueService mailQueueService,
    IPropertyRepository propertyRepository)
    : ServiceBase, IAssetAssignmentService
{

    public async Task<AssetAssignmentSettings> GetSettingsAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");

        return await assetAssignmentRepository.GetSettingsAsync(cancellationToken);
    }

    public async Task<AssetCheckSettings> GetAssetCheckSettingsAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");

        return await assetAssignmentRepository.GetAssetCheckSettingsAsync(cancellationToken);
    }

    /// <summary>
    /// Returns true only when both stored texts for the current person's language LCID equal the
    /// configured defaults; the second message is not fetched when the first already differs.
    /// </summary>
    public async Task<bool> AllDefaultNotificationsUsedAsync(CancellationToken cancellationToken)
    {
        var localeId = personService.GetLanguage().LCID;

        if ((await assetAssignmentRepository.GetLocalizedUserConfirmMessageAsync(localeId, cancellationToken)).Text != settingsAmService.AssetAssignmentReceptionConfirmationDefaultText()) 
        { 
            return false; 
        }

        if ((await assetAssignmentRepository.GetLocalizedAutoSendMessageAsync(localeId, cancellationToken)).Text != settingsAmService.AssetAssignmentNotificationOfReturnedAssetDefaultText()) 
        { 
            return false; 
        }

        return true;
    }

    public async Task<AssetSettings.MessageModel> GetLocalizedUserConfirmMessageAsync(int localeId, CancellationToken cancellationToken) 
    {
        Log.Trace("{LocaleId}", localeId);

        return await assetAssignmentRepository.GetLocalizedUserConfirmMessageAsync(localeId, cancellationToken);
    }

    public async Task<AssetSettings.MessageModel> GetLocalizedAutoSendMessageAsync(int localeId, CancellationToken cancellationToken) 
    {
        Log.Trace("{LocaleId}", localeId);

        return await assetAssignmentRepository.GetLocalizedAutoSendMessageAsync(localeId, cancellationToken);
    }

    public void SendMessage(string from, string subject, string text, List<string> bcc, List<Attachment> attachments = null)        
    {
        Log.Trace("{From} {Subject} {Text} {Bcc} {Attachments}", from, subject, text, bcc?.Count, attachments?.Count);

        // Scripts are stripped here and again inside AddHtmlTags.
        text = text.StripJavaScript(true);
        text = AddHtmlTags(text);

        var mailMessage = new MailMessage()
        {
            DefaultCharset = Encoding.UTF8,
            Subject = subject,
            BodyHtml = text
        };

        mailMessage.From.Add(from);

        if (attachments != null)
        {
            mailMessage.Attachments.AddRange(attachments);
        }

        // The same MailMessage gets a new Bcc before each Queue call. For example, 950 addresses
        // give batches of 400, 400 and 150 and three queued messages; an empty list queues
        // nothing.
        foreach (var group in DivideByNumber(bcc, 400))
        {
            mailMessage.Bcc = new Rebex.Mime.Headers.MailAddressCollection(string.Join(";", group));
            mailQueueService.Queue(mailMessage, MailQueuePriority.Standard);
        }
    }

    /// <summary>
    /// Builds a full HTML document: a UTF-8 meta tag, then a fixed stylesheet that zeroes page and
    /// paragraph margins and gives empty paragraphs one line of height. The text sits in a div
    /// whose style attribute holds ServiceDesk_HtmlStyle, left empty when that property is null.
    /// </summary>
    private string AddHtmlTags(string htmlMessage) 
    {
        string head = "<style type=\"text/css\">body, html, p{margin: 0px; padding: 0px;} p:empty {height: 1em;} p.MsoNormal span:empty {height: 1em; display: block;} p.MsoNormal, li.MsoNormal, div.MsoNormal{margin: 0px;} html {cursor: text;} body {padding: 0px; margin: 0px;}</style>";

        // A null message yields an empty div rather than an exception.
        if (htmlMessage == null) 
        { 
            htmlMessage = string.Empty; 
        }

        htmlMessage = htmlMessage.StripJavaScript(true);        
        // CR and LF characters are removed, so line breaks in the body come only from HTML tags.
        htmlMessage = htmlMessage.Replace("\r", "");
        htmlMessage = htmlMessage.Replace("\n", "");

        return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">" + head + "</head><body><div style=\"" + propertyRepository.ServiceDesk_HtmlStyle?.ToString() + "\">" + htmlMessage + "</div></body></html>";
    }

    /// <summary>
    /// Splits source into consecutive lists of at most number items by integer-dividing each
    /// element's index: with number 400, indexes 0–399 form the first list and 400–799 the second,
    /// and the original order is kept.
    /// </summary>
    private List<List<string>> DivideByNumber(List<string> source, int number) 
    {
        return source
            .Select((x, i) => new { Index = i, Value = x })
            .GroupBy(x => x.Index / number)
            .Select(x => x.Select(v => v.Value).ToList()).ToList();        
    }

    public string ReplaceMyAsset(string text, string myAsset) 
    {
        Log.Trace("{Text} {MyAsset}", text, myAsset);

        // The link points to the asset tab of the person detail page under WebAppUrl, with myAsset
        // as the link text; every occurrence of the [$MyAssetPageUrl$] placeholder is replaced.
        string myAssetLink = $"<a href=\"{propertyRepository.WebAppUrl.Value}/Person/Detail?tab=asset\">{myAsset}</a>";

        return text.Replace("[$MyAssetPageUrl$]", myAssetLink);
    }
}

#endregion
