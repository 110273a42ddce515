/*
 * Builds and queues the e-mail that tells a recipient about a generated handover document awaiting
 * web confirmation. SendMessage first checks that the feature is on and the document qualifies. It
 * then gets the receiver's address and locale from the handover repository, loads the OnTransfer
 * template in that locale and fills its placeholders through EvaluateTemplate. The subject is
 * filled without encoding. The body path HTML-encodes text from the model and wraps the result in
 * an HTML page. The message is only queued, so a true result means it was queued, not delivered.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM;
using Mimerex.WebApp.Models.AM.ElectronicHandover;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common;
using Mimerex.WebApp.Service.Common.Interfaces;
using Rebex.Mail;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.WebApp.Service.AM
{
    public class ElectronicHandoverService : IElectronicHandoverService
    {
        public IDocumentService documentService = new DocumentService();
        public IAMDocumentRepository documentAmRepository = new AMDocumentRepository();
        public IElectronicHandoverRepository electronicHandoverRepository = new ElectronicHandoverRepository();
        private readonly ILocalizationRepository localizationRepository;

        /// <summary>
        /// The localization repository comes in through the constructor; the other repositories are
        /// created in field initializers.
        /// </summary>
        public ElectronicHandoverService(ILocalizationRepository localizationRepository)
        {
            this.localizationRepository = localizationRepository;
        }

        public bool SendMessage(Mimerex.API.AM.Model.Print.GeneratePdfModel model)
        {
            // Sends only when handover forms are activated, the document is not invalidated and
            // its confirm type is Web; any other case returns false without touching the
            // repositories.
            if (!ActivationHelper.IsElectronicHandoverFormsActivated || model.Invalidated || model.TransferConfirmType != (short)Mimerex.API.AM.Model.Print.ObjectsPrintModel.TransferConfirmType.Web)
            {
                return false;
            }

            ElectronicHandoverMessageToSendModel message = electronicHandoverRepository.MessageToSend(model.GeneratedDocumentId);
            // A missing message row or a blank address is traced as a warning and reported as
            // false rather than thrown.
            if (message == null || string.IsNullOrWhiteSpace(message.PersonEmail))
            {
                Trace.TraceWarning($"Unable to get receiver email for document ID={model.GeneratedDocumentId}");
                return false;
            }

            MailMessage mail = new MailMessage();
            // The template is chosen by the OnTransfer rule type and the receiver's locale, so the
            // text is in the receiver's language.
            vEmailTemplateLoc template = localizationRepository.GetEmailTemplateByTransferRule(Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.OnTransfer, message.PersonLocaleId);
            mail.DefaultCharset = Encoding.UTF8;
            mail.Subject = EvaluateTemplate(template.LocalizedSubject.StripNonPrintableCharacters(), model);
            mail.BodyHtml = GetMessageBody(template.LocalizedTextBody, model);
            mail.To.Add(message.PersonEmail);
            string from = DbProperty.MimerexStandardSenderAddress;
            // A From address is added only when the standard sender address is configured.
            if (!string.IsNullOrWhiteSpace(from))
            {
                mail.From.Add(from);
            }
            // The mail goes to the queue with high priority instead of being sent inline.
            Email.Queue(mail, Email.MailQueuePriority.QueueWithHighPriority);
            return true;
        }

        private string EvaluateTemplate(string template, Mimerex.API.AM.Model.Print.GeneratePdfModel model)
        {
            // Used for the subject: the identity function leaves substituted values unencoded.
            return EvaluateTemplate(template, model, value => value);
        }

        private string EvaluateTemplate(string template, Mimerex.API.AM.Model.Print.GeneratePdfModel model, Func<string, string> encode)
        {
            IEnumerable<Mimerex.WebApp.Models.Database.TransferConfirmAlertRule> rules = Mimerex.WebApp.Models.Database.TransferConfirmAlertRule.GetAllRules();
            Mimerex.WebApp.Models.Database.TransferConfirmAlertRule transferRecipientRule = null;
            Mimerex.WebApp.Models.Database.TransferConfirmAlertRule transferIssuerRule = null;
            Mimerex.WebApp.Models.Database.TransferConfirmAlertRule transferTeamMemberRule = null;
            // Only active rules with the matching ids count. A rule that is absent or inactive
            // makes its day placeholder read "0"; for example, with no active team-member rule,
            // TeamAlertDays becomes "0".
            if (rules.Count() > 0)
            {
                transferRecipientRule = rules.Where(o => o.id == (short)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.OnTransferUser && o.Active == true).FirstOrDefault();
                transferIssuerRule = rules.Where(o => o.id == (short)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.OnTransferByUser && o.Active == true).FirstOrDefault();
                transferTeamMemberRule = rules.Where(o => o.id == (short)Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType.OnTransferUserTeamMember && o.Active == true).FirstOrDefault();
            }

            // The MyDocuments link is built from the configured web app URL and inserted as markup
            // without passing through encode.
            template = template.Replace(TemplateExtensions.Wrap("MyDocumentsURL"), $"<a href=\"{DbProperty.WebAppUrl}/MyDocuments\">{DbProperty.WebAppUrl}/MyDocuments</a>");
            template = template.Replace(TemplateExtensions.Wrap("TeamAlertDays"), transferTeamMemberRule == null ? "0" : transferTeamMemberRule.AlertAfterDays.ToString());
            template = template.Replace(TemplateExtensions.Wrap("FromPersonName"), encode(model.HandingOverUserName ?? ""));
            template = template.Replace(TemplateExtensions.Wrap("ToPersonName"), encode(model.RecipientUserName ?? ""));
            // ToShortDateString uses the current thread's culture, not the receiver's locale.
            template = template.Replace(TemplateExtensions.Wrap("Date"), model.IssuedDate.ToShortDateString());
            template = template.Replace(TemplateExtensions.Wrap("FromAlertDays"), transferIssuerRule == null ? "0" : transferIssuerRule.AlertAfterDays.ToString());
            template = template.Replace(TemplateExtensions.Wrap("ToAlertDays"), transferRecipientRule == null ? "0" : transferRecipientRule.AlertAfterDays.ToString());
            // Free text, names and the document number go through encode, so in the body any
            // markup they contain is shown as text.
            template = template.Replace(TemplateExtensions.Wrap("Text"), encode(model.Text ?? ""));
            template = template.Replace(TemplateExtensions.Wrap("TransferNumber"), encode(model.DocumentNumber ?? ""));
            return template;
        }

        private string GetMessageBody(string template, Mimerex.API.AM.Model.Print.GeneratePdfModel model)
        {
            // Newlines are turned into breaks before placeholders are filled, so line breaks
            // inside substituted values are not converted.
            template = template.Replace("\n", "<br />");
            template = EvaluateTemplate(template, model, System.Net.WebUtility.HtmlEncode);
            // The template sits in a single table cell, and the configured HTML header is used as
            // the page's style block.
            string htmlBody = $"<!DOCTYPE html><html><head><style type=\"text/css\">{DbProperty.HTMLHeader}</style></head><body><table class=\"notification_border\"><tr><td class=\"base_font\">{template}</td></tr></table></body></html>";
            return htmlBody;
        }
    }
}
