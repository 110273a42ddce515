/*
 * Builds and queues an HTML email, from the localized transfer-accepted template, to the person
 * the handover repository returns for a generated document. It runs only when electronic handover
 * forms are active and the document is valid. SendMessage looks up that person's email and locale,
 * then passes both the subject and the body through the same placeholder substitution. Only the
 * body gets HTML encoding and line-break conversion. Alert-day figures come from the
 * transfer-confirmation alert rules, which are read again on each evaluation.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.ElectronicHandover;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;
using Rebex.Mail;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class ElectronicHandoverService : IElectronicHandoverService
    {
        private readonly API.Common.Repository.ILocalizationRepository localizationRepository;
        public Common.IDocumentService documentService = new Common.Implementation.DocumentService();
        public IAMDocumentRepository documentAmRepository = new AMDocumentRepository();
        public IElectronicHandoverRepository electronicHandoverRepository = new ElectronicHandoverRepository();

        public ElectronicHandoverService(API.Common.Repository.ILocalizationRepository localizationRepository)
        {
            this.localizationRepository = localizationRepository;
        }

        /// <summary>
        /// Returns true only once a message is queued. It returns false when the feature is off,
        /// the model is invalidated, the confirm mode is not the electronic form, or no receiver
        /// email is found.
        /// </summary>
        public bool SendMessage(GeneratePdfModel model)
        {
            if (!ActivationHelper.IsElectronicHandoverFormsActivated || model.Invalidated ||
                model.TransferConfirmType != (int)TransferConfirmMode.ElectronicForm)
            {
                return false;
            }

            var message = electronicHandoverRepository.MessageToSend(model.GeneratedDocumentId);
            if (message == null || string.IsNullOrWhiteSpace(message.PersonEmail))
            {
                Trace.TraceWarning($"Unable to get receiver email for document ID={model.GeneratedDocumentId}");
                return false;
            }

            MailMessage emailMessage = new MailMessage();
            var localizedTemplate = localizationRepository.GetEmailTemplateByTransferRule(API.Common.Model.Database.TransferConfirmAlertRule.RuleType.TransferAccepted, message.PersonLocaleId);
            emailMessage.DefaultCharset = Encoding.UTF8;
            // The subject is substituted without HTML encoding; only the body encodes the names,
            // free text and transfer number.
            emailMessage.Subject = EvaluateTemplate(localizedTemplate.LocalizedSubject.StripNonPrintableCharacters(), model);
            emailMessage.BodyHtml = GetMessageBody(localizedTemplate.LocalizedTextBody, model);
            emailMessage.From.Add(DbProperty.MimerexStandardSenderAddress);
            emailMessage.To.Add(message.PersonEmail);
            // The message is queued at critical priority rather than sent here, so true means
            // queued, not delivered.
            Email.Queue(emailMessage, Email.MailQueuePriority.Critical);

            return true;
        }

        private string EvaluateTemplate(string template, GeneratePdfModel model)
        {
            return EvaluateTemplate(template, model, false);
        }

        private string EvaluateTemplate(string template, GeneratePdfModel model, bool htmlEncode)
        {
            // Only the person names, free text and transfer number pass through encode. The My
            // Documents anchor element is inserted as markup in both modes, and the numeric values
            // are not encoded.
            Func<string, string> encode = value => htmlEncode ? WebUtility.HtmlEncode(value) : value;
            var rules = Models.Database.TransferConfirmAlertRule.GetAllRules();
            Models.Database.TransferConfirmAlertRule ruleTo = null;
            Models.Database.TransferConfirmAlertRule ruleFrom = null;
            Models.Database.TransferConfirmAlertRule ruleTeam = null;

            // A rule counts only if it is active. A missing or inactive rule leaves its variable
            // null, and its days placeholder becomes "0".
            if (rules.Count() > 0)
            {
                ruleTo = rules.Where(o => o.id == (int)API.Common.Model.Database.TransferConfirmAlertRule.RuleType.NotConfirmedByRecipient && o.Active).FirstOrDefault();
                ruleFrom = rules.Where(o => o.id == (int)API.Common.Model.Database.TransferConfirmAlertRule.RuleType.TransferWaitingForAccept && o.Active).FirstOrDefault();
                ruleTeam = rules.Where(o => o.id == (int)API.Common.Model.Database.TransferConfirmAlertRule.RuleType.NotConfirmedInTeam && o.Active).FirstOrDefault();
            }

            template = template.Replace("MyDocumentsURL".Wrap(), $@"<a href=""{DbProperty.WebAppUrl}/MyDocuments"">{DbProperty.WebAppUrl}/MyDocuments</a>");
            template = template.Replace("TeamAlertDays".Wrap(), ruleTeam != null ? ruleTeam.AlertAfterDays.ToString() : "0");
            template = template.Replace("FromPersonName".Wrap(), encode(model.HandingOverUserName ?? ""));
            template = template.Replace("ToPersonName".Wrap(), encode(model.RecipientUserName ?? ""));
            // ToShortDateString formats with the current culture, not the receiver's locale.
            template = template.Replace("Date".Wrap(), model.IssuedDate.ToShortDateString());
            template = template.Replace("FromAlertDays".Wrap(), ruleFrom != null ? ruleFrom.AlertAfterDays.ToString() : "0");
            template = template.Replace("ToAlertDays".Wrap(), ruleTo != null ? ruleTo.AlertAfterDays.ToString() : "0");
            template = template.Replace("Text".Wrap(), encode(model.Text ?? ""));
            template = template.Replace("TransferNumber".Wrap(), encode(model.DocumentNumber ?? ""));

            return template;
        }

        private string GetMessageBody(string template, GeneratePdfModel model)
        {
            // Newlines are turned into <br /> before substitution. So only the template's own line
            // breaks become breaks, and newlines inside substituted values are left as they are.
            template = template.Replace("\n", "<br />");

            template = EvaluateTemplate(template, model, true);

            string strBody = $"<!DOCTYPE html><html><head><style type=\"text/css\">{DbProperty.HTMLHeader}</style></head>" +
                                    $"<body><table class=\"notification_border\"><tr><td class=\"base_font\">{template}</td></tr></table></body></html>";
            return strBody;
        }
    }
}
