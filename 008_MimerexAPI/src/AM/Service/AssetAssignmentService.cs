/*
 * Reads asset-assignment and asset-check settings and localized notification texts through the
 * repository, and sends HTML notification mail through the mail queue.
 * AllDefaultNotificationsUsedAsync compares the current person's localized texts with the defaults
 * supplied by the settings service. SendMessage strips scripts from the body and wraps it in an
 * HTML page through AddHtmlTags. It then queues one message for each chunk of blind-copy
 * recipients. ReplaceMyAsset turns a placeholder into a link to the asset tab of the person detail
 * page, under the configured web app URL.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Service;
using System.Threading.Tasks;
using System.Threading;
using Mimerex.API.AM.Model.AssetSettings;
using Rebex.Mail;
using Attachment = Rebex.Mail.Attachment;
using MailMessage = Rebex.Mail.MailMessage;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Utils;
using static Mimerex.API.Common.Email;
using Rebex.Net;
using Mimerex.API.Common.Repository.Interfaces;
using Rebex.Mime.Headers;
using Mimerex.API.Common.Model;

namespace Mimerex.API.AM.Service
{
    class AssetAssignmentService : ServiceBase, IAssetAssignmentService
    {
        private readonly IAssetAssignmentRepository assetAssignmentRepository;
        private readonly IPersonService personService;
        private readonly ISettingsAmService settingsAmService;
        private readonly IMailQueueService mailQueueService;
        private readonly IPropertyRepository propertyRepository;
        /// <summary>
        /// Maximum number of Bcc addresses per queued message; for example, 120 recipients are sent
        /// as messages of 50, 50 and 20.
        /// </summary>
        private readonly int recipientsChunkSize = 50;

        public AssetAssignmentService(IAssetAssignmentRepository assetAssignmentRepository,
            IPersonService personService,
            ISettingsAmService settingsAmService,
            IMailQueueService mailQueueService,
            IPropertyRepository propertyRepository)
        {
            this.assetAssignmentRepository = assetAssignmentRepository;
            this.personService = personService;
            this.settingsAmService = settingsAmService;
            this.mailQueueService = mailQueueService;
            this.propertyRepository = propertyRepository;
        }

        public async Task<AssetAssignmentSettings> GetSettingsAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            return await this.assetAssignmentRepository.GetSettingsAsync(cancellationToken);
        }

        public async Task<AssetCheckSettings> GetAssetCheckSettingsAsync(CancellationToken cancellationToken)
        {
            Log.Trace("");
            return await this.assetAssignmentRepository.GetAssetCheckSettingsAsync(cancellationToken);
        }

        public async Task<bool> AllDefaultNotificationsUsedAsync(CancellationToken cancellationToken)
        {
            // Texts are fetched for the LCID of the current person's language, so the result
            // depends on who calls.
            var localeId = this.personService.GetLanguage().LCID;

            var confirmReceptionMessage = (await this.assetAssignmentRepository.GetLocalizedUserConfirmMessageAsync(localeId, cancellationToken));
            // Returns false at the first text that differs from its default, and the
            // returned-asset text is fetched only when the confirmation text matches.
            if (confirmReceptionMessage.Text != this.settingsAmService.AssetAssignmentReceptionConfirmationDefaultText())
            {
                return false;
            }

            var notificationOfReturnedAssetMessage = (await this.assetAssignmentRepository.GetLocalizedAutoSendMessageAsync(localeId, cancellationToken));
            if (notificationOfReturnedAssetMessage.Text != this.settingsAmService.AssetAssignmentNotificationOfReturnedAssetDefaultText())
            {
                return false;
            }

            return true;
        }

        public async Task<MessageModel> GetLocalizedUserConfirmMessageAsync(int localeId, CancellationToken cancellationToken)
        {
            Log.Trace("{LocaleId}", localeId);
            return await this.assetAssignmentRepository.GetLocalizedUserConfirmMessageAsync(localeId, cancellationToken);
        }

        public async Task<MessageModel> GetLocalizedAutoSendMessageAsync(int localeId, CancellationToken cancellationToken)
        {
            Log.Trace("{LocaleId}", localeId);
            return await this.assetAssignmentRepository.GetLocalizedAutoSendMessageAsync(localeId, cancellationToken);
        }

        public void SendMessage(string from, string subject, string text, List<string> bcc, List<Attachment> attachments = null)
        {
            Log.Trace("{From} {Subject} {Text} {Bcc} {Attachments}", from, subject, text, bcc?.Count, attachments?.Count);
            text = text.StripJavaScript();
            text = this.AddHtmlTags(text);

            var mailMessage = new MailMessage();
            mailMessage.DefaultCharset = Encoding.UTF8;
            mailMessage.Subject = subject;
            mailMessage.BodyHtml = text;
            // No To recipients are set, so every addressee is reached through Bcc.
            mailMessage.From.Add(from);

            if (attachments != null)
            {
                mailMessage.Attachments.AddRange(attachments);
            }

            // The same MailMessage instance is reused: its Bcc is replaced before each Queue call,
            // while subject, body and attachments stay the same for every chunk.
            foreach (var bccChunk in bcc.Chunk(recipientsChunkSize))
            {
                // The chunk's addresses are joined with semicolons into one string, which is
                // passed to the MailAddressCollection constructor.
                mailMessage.Bcc = new MailAddressCollection(string.Join(";", bccChunk)); //Bcc = el1;el2;el3;....
                this.mailQueueService.Queue(mailMessage, MailQueuePriority.Standard);
            }
        }

        private string AddHtmlTags(string htmlMessage)
        {
            var style = "<style type=\"text/css\">body, html, p{margin: 0px; padding: 0px;} p:empty {height: 1em;} p.MsoNormal span:empty {height: 1em; display: block;} p.MsoNormal, li.MsoNormal, div.MsoNormal{margin: 0px;} html {cursor: text;} body {padding: 0px; margin: 0px;}</style>";

            // A null body becomes empty, so the page is still built, with an empty div.
            if (htmlMessage == null)
            {
                htmlMessage = string.Empty;
            }

            htmlMessage = htmlMessage.StripJavaScript();
            // Carriage returns and line feeds are removed, so line breaks in the mail must come
            // from HTML tags rather than raw newlines.
            htmlMessage = htmlMessage.Replace("\r", "");
            htmlMessage = htmlMessage.Replace("\n", "");

            // A null ServiceDesk_HtmlStyle interpolates as empty, which leaves an empty style
            // attribute on the wrapping div.
            return "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">" +
                $"{style}" +
                    "</head>" +
                    $"<body><div style=\"{this.propertyRepository.ServiceDesk_HtmlStyle?.ToString()}\">{htmlMessage}</div></body>" +
                    $"</html>";
        }

        public string ReplaceMyAsset(string text, string myAsset)
        {
            Log.Trace("{Text} {MyAsset}", text, myAsset);
            string htmlLink = $"<a href=\"{this.propertyRepository.WebAppUrl.Value}/Person/Detail?tab=asset\">{myAsset}</a>";
            // Replace substitutes every occurrence of the placeholder, and text without it is
            // returned unchanged.
            return text.Replace("[$MyAssetPageUrl$]", htmlLink);
        }
    }
}
