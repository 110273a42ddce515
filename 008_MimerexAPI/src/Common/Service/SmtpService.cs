/*
 * Builds a System.Net.Mail SmtpClient from the stored tSmtp record and reports whether and how
 * outgoing email is set up. GetSmtpClient holds the core rules and returns null whenever no usable
 * client can be made. IsSendingEmailsConfigured checks the Graph API method against the property
 * repository and the OAuth fields, and judges every other method by whether GetSmtpClient yields a
 * client. GetSendingMessageType turns a configured method into a display label. GetSmtpClient and
 * IsSendingEmailsConfigured read the record from the SMTP repository only when the caller passes
 * none.
 */
using System;
using System.Net;
using System.Net.Mail;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service
{
    internal class SmtpService : ServiceBase, ISmtpService
    {
        private const int SmtpPortNumber = 25;

        private readonly ISmtpRepository smtpRepository;
        private readonly IPropertyRepository propertyRepository;

        public SmtpService(ISmtpRepository smtpRepository, IPropertyRepository propertyRepository)
        {
            this.smtpRepository = smtpRepository;
            this.propertyRepository = propertyRepository;
        }

        public SmtpClient GetSmtpClient(tSmtp smtp = null)
        {
            Log.Trace("");

            // If no record is passed and the repository also has none, the null-conditional below
            // gives a null address, so the method returns null.
            smtp = smtp ?? this.smtpRepository.Get();
            var smtpServerAddress = smtp?.sSmtpAddress;
            if (string.IsNullOrWhiteSpace(smtpServerAddress))
            {
                return null;
            }

            // Exchange Online SMTP needs all OAuth fields, and Graph API sending never uses an
            // SmtpClient, so both yield null even when an address is set.
            if ((smtp.SendEmailMethodTypeId == SendEmailMethodTypes.ExchangeOnlineSmtp && !OauthParametersFilledIn(smtp)) ||
                (smtp.SendEmailMethodTypeId == SendEmailMethodTypes.ExchangeOnlineNew))
            {
                return null;
            }

            var smtpClient = new SmtpClient();
            try
            {
                smtpClient.Host = smtpServerAddress;
                // A missing port falls back to 25.
                smtpClient.Port = smtp.nSmtpPort ?? SmtpPortNumber;
                smtpClient.EnableSsl = smtp.bSmtpSsl;
                // Methods other than the two SMTP ones below, such as Exchange Online SMTP, get a
                // client with no credentials set here.
                if (smtp.SendEmailMethodTypeId == SendEmailMethodTypes.SmtpIntegratedAuthentication)
                {
                    smtpClient.UseDefaultCredentials = true;
                }
                else if (smtp.SendEmailMethodTypeId == SendEmailMethodTypes.SmtpBasicAuthentication)
                {
                    smtpClient.Credentials = new NetworkCredential(smtp.sSmtpLogin, smtp.sSmtpPswd);
                }
            }
            catch
            {
                // If a setter throws, the half-built client is disposed and null is returned, so
                // callers never receive it.
                smtpClient.Dispose();
                return null;
            }

            return smtpClient;
        }

        private bool IsSmtpConfigured(tSmtp smtp)
        {
            Log.Trace("");

            // The client is built only to test for null and is disposed at once. The record passed
            // in keeps GetSmtpClient from reading the repository again.
            using (var smtpClient = GetSmtpClient(smtp))
            {
                return smtpClient != null;
            }
        }

        public MimerexSendingEmailsModel GetMimerexSendingEmailsModel()
        {
            Log.Trace("");

            var smtp = smtpRepository.Get();
            if (smtp == null)
            {
                return null;
            }

            // The method id lets callers choose between Graph API and SmtpClient sending.
            // SmtpClient stays null for Graph API, and also when the SMTP settings are incomplete.
            var mimerexSendMailModel = new MimerexSendingEmailsModel() { SendEmailMethodTypeId = smtp.SendEmailMethodTypeId };
            if (smtp.SendEmailMethodTypeId != SendEmailMethodTypes.ExchangeOnlineNew)
            {
                mimerexSendMailModel.SmtpClient = GetSmtpClient(smtp);
            }

            return mimerexSendMailModel;
        }

        public bool IsSendingEmailsConfigured(tSmtp smtp = null)
        {
            Log.Trace("");

            smtp = smtp ?? smtpRepository.Get();
            if (smtp == null)
            {
                return false;
            }

            if (smtp.SendEmailMethodTypeId == SendEmailMethodTypes.ExchangeOnlineNew)
            {
                // Graph API sending counts as configured only with a non-blank URL, a non-zero
                // port and all OAuth fields filled.
                return !string.IsNullOrWhiteSpace(propertyRepository.Microsoft_GraphApi_Url.Value)
                    && propertyRepository.Microsoft_GraphApi_Port.Value != 0
                    && OauthParametersFilledIn(smtp);
            }

            return IsSmtpConfigured(smtp);
        }

        public string GetSendingMessageType()
        {
            Log.Trace("");

            var smtp = smtpRepository.Get();
            // The loaded record is passed on so IsSendingEmailsConfigured does not read the
            // repository a second time.
            if (smtp == null || !IsSendingEmailsConfigured(smtp)) { return "Not set"; }

            // A method id outside these four throws instead of returning a label.
            return smtp.SendEmailMethodTypeId switch
            {
                SendEmailMethodTypes.ExchangeOnlineNew => "Exchange Online - Graph API",
                SendEmailMethodTypes.ExchangeOnlineSmtp => "Exchange Online - SMTP",
                SendEmailMethodTypes.SmtpBasicAuthentication => "SMTP - Username and password",
                SendEmailMethodTypes.SmtpIntegratedAuthentication => "SMTP - Integrated authentication",
                _ => throw new NotImplementedException()
            };
        }

        private bool OauthParametersFilledIn(tSmtp smtp)
        {
            // The login is required along with the three OAuth values, and a null, empty or
            // whitespace-only value in any of them fails the check.
            if (string.IsNullOrWhiteSpace(smtp.ClientId) ||
                string.IsNullOrWhiteSpace(smtp.TenantId) ||
                string.IsNullOrWhiteSpace(smtp.ClientSecret) ||
                string.IsNullOrWhiteSpace(smtp.sSmtpLogin))
            {
                return false;
            }
            return true;
        }
    }
}
