/*
 * Turns a stored incoming e-mail into a new ticket. The id constructor reads the raw EML bytes
 * from ReceivedMessage and parses them with Rebex, and LoadValues then fills the subject,
 * requester and last-used service from the sender. Execute reloads the message inside a
 * transaction and copies file attachments and referenced inline images into the temporary document
 * store. It then builds a NewTicketModel with a starting mail act, calls the ticket API, adds a
 * system act, commits and deletes the stored message. SenderPerson and the ticket's requester
 * columns are two views of the same data: the getter builds a person from the columns, and the
 * setter writes them back.
 */
using System;
using System.Linq;
using System.IO;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure;
using Dapper;
using Mimerex.WebApp.Models.Database;
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;
using Mimerex.WebApp.Resources;
using Mimerex.API.SD;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.AspNetCore.StaticFiles;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using Mimerex.API.SD.Model;
using Mimerex.API.Common.Model.Database;
using System.Web;

namespace Mimerex.WebApp.Models
{
    public class TicketFromMailModel : tHdTicket
    {
        [Display(Name = "Requester", ResourceType = typeof(Localization))]
        public override int liHdTicketUserPersonId { get => base.liHdTicketUserPersonId; set => base.liHdTicketUserPersonId = value; }

        [Display(Name = "Service", ResourceType = typeof(Localization))]
        public override int liHdTicketHdSectionId { get => base.liHdTicketHdSectionId; set => base.liHdTicketHdSectionId = value; }

        private tPerson _senderPerson;
        /// <summary>
        /// Each read builds a new tPerson from the requester columns, so edits to the returned
        /// object reach the ticket only if it is assigned back. The account id is looked up by the
        /// company name.
        /// </summary>
        public tPerson SenderPerson
        {
            get
            {
                _senderPerson = new tPerson()
                {
                    iPersonId = liHdTicketUserPersonId,
                    sPerson = sHdTicketUser,
                    liAccountId = tAccount.GetId(sHdTicketUserCompany),
                    sPersonEmail = sHdTicketUserEmail,
                    sPersonPhone = sHdTicketUserPhone,
                    mPersonContact = mHdTicketUserContact,
                    sPersonMobile = sHdTicketUserMobile,
                    sPersonOffice = sHdTicketUserOffice,
                    sPersonDepartment = sHdTicketUserDepartment,
                    sPersonWorkPosition = sHdTicketUserWorkPosition,
                    Email2 = UserEmail2,
                    Phone2 = UserPhone2,
                    bPersonShared = isShared,
                    sPersonCompany = sHdTicketUserCompany
                };
                return _senderPerson;
            }

            set
            {
                // Null falls back to the guest person and clears every requester column.
                if (value == null)
                {
                    liHdTicketUserPersonId = tPerson.GetGuestPersonId();

                    sHdTicketUserCompany = null;
                    sHdTicketUser = null;
                    sHdTicketUserEmail = null;
                    sHdTicketUserPhone = null;
                    mHdTicketUserContact = null;
                    sHdTicketUserMobile = null;
                    sHdTicketUserOffice = null;
                    sHdTicketUserDepartment = null;
                    sHdTicketUserWorkPosition = null;
                    UserEmail2 = null;
                    UserPhone2 = null;
                    return;
                }

                // A person without a positive id is stored against the guest person id, but their
                // name and contact details are still copied.
                if (value.iPersonId > 0)
                {
                    liHdTicketUserPersonId = value.iPersonId;
                }
                else
                {
                    liHdTicketUserPersonId = tPerson.GetGuestPersonId();
                }

                sHdTicketUser = value.sPerson;
                // The company is the linked account's name when an account id is set, otherwise
                // the person's own company text.
                sHdTicketUserCompany = value.liAccountId.HasValue ? tAccount.Get(value.liAccountId.Value).sAccount : value.sPersonCompany;
                sHdTicketUserEmail = value.sPersonEmail;
                sHdTicketUserPhone = value.sPersonPhone;
                mHdTicketUserContact = value.mPersonContact;
                sHdTicketUserMobile = value.sPersonMobile;
                sHdTicketUserOffice = value.sPersonOffice;
                sHdTicketUserDepartment = value.sPersonDepartment;
                sHdTicketUserWorkPosition = value.sPersonWorkPosition;
                UserEmail2 = value.Email2;
                UserPhone2 = value.Phone2;

                // An explicit company text on the person overrides the account name set above.
                if (value.sPersonCompany != null)
                {
                    sHdTicketUserCompany = value.sPersonCompany;
                }
            }
        }

        [Display(Name = "Attachments", ResourceType = typeof(Localization))]
        public AttachmentsModel Attachments { get; set; }
        [Display(Name = "UnregisteredUser", ResourceType = typeof(Localization))]
        public bool UnregisteredUser { get; set; }

        public bool UnregisteredSender { get; set; }
        public bool UnregisteredCreator { get; set; }
        public MailMessage Email { get; set; }
        public int EmailId { get; set; }
        public int SectionRequesterId { get; set; }

        [Display(Name = "Subject", ResourceType = typeof(Localization))]
        public override string sHdTicket { get => base.sHdTicket; set => base.sHdTicket = value; }

        public TicketFromMailModel()
        {
            Email = new MailMessage();
            Attachments = new AttachmentsModel();
        }

        public TicketFromMailModel(int id) : this()
        {
            EmailId = id;
            LoadEmailFromDb();
            LoadValues();
        }

        /// <summary>
        /// Copies the subject from the parsed mail and matches the first From address to a person.
        /// When nothing matches, the current user becomes the requester and UnregisteredSender is
        /// set. The service defaults to the one the requester used last.
        /// </summary>
        public void LoadValues()
        {
            UnregisteredSender = false;
            sHdTicket = Email.Subject;
            int? personId = GetPersonIdFromEmail(Email.From.First().Address, Email.From.First().DisplayName);
            if (!personId.HasValue)
            {
                SenderPerson = tPerson.Get(PersonPrincipal.CurrentPersonId);
                UnregisteredSender = true;
            }
            else
            {
                SenderPerson = tPerson.Get(personId.Value);
            }
            liHdTicketUserPersonId = SenderPerson.iPersonId;
            liHdTicketHdSectionId = tPerson.GetLastUsedService(SenderPerson.iPersonId);
        }

        /// <summary>
        /// Matches on either e-mail column get priority 0 and display-name matches get priority 1,
        /// so an address hit beats a name hit. Hidden, disabled and removed persons are filtered
        /// out after the union, and null comes back when nothing is left. Example: a sender with an
        /// unknown address whose display name equals an active person's sPerson resolves to that
        /// person.
        /// </summary>
        public int? GetPersonIdFromEmail(string email, string displayName)
        {
            using var scope = ConnectionScope.Get();
            return scope.Connection.ExecuteScalar<int?>(
            @"SELECT TOP 1 iPersonId FROM (
                    SELECT *, 0 AS [priority] FROM tPerson WHERE sPersonEmail = @email OR Email2 = @email
                    UNION ALL
                    SELECT *, 1 AS [priority] FROM tPerson WHERE sPerson = @displayName
                ) p WHERE p.bHidden = 0 AND p.bPersonAccountDisabled = 0 AND p.dPersonRemoved IS NULL ORDER BY [priority] ASC",
            new { email, displayName }, scope.Transaction);
        }

        /// <summary>
        /// Throws when the row is missing or its blob is empty. After parsing, a non-empty subject
        /// is passed through TrimSubjectAbbreviations.
        /// </summary>
        public void LoadEmailFromDb()
        {
            byte[] onlyEml;
            using (var scope = ConnectionScope.Get())
            {
                onlyEml = scope.Connection.QuerySingleOrDefault<byte[]>("SELECT EmlMail FROM ReceivedMessage WHERE id = @EmailId", new { EmailId = EmailId }, scope.Transaction);
            }

            if (onlyEml != null && onlyEml.Length > 0)
            {
                Email = new MailMessage();
                Email.Load(onlyEml);
                if (!string.IsNullOrEmpty(Email.Subject))
                {
                    Email.Subject = Mimerex.Global.StringLib.TrimSubjectAbbreviations(Email.Subject);
                }
            }
            else
            {
                throw new Exception(Localization.OALoadEmailFromDbException);
            }
        }

        /// <summary>
        /// With isAttachment true, every file attachment is added under the given upload id.
        /// Otherwise only linked resources whose cid occurs in the HTML body are stored. Each such
        /// reference is rewritten to the [$cid:guid$] form using the guid the store returns.
        /// </summary>
        public void SaveDocumentsIntoStore(Guid UniqueUploadId, bool isAttachment)
        {
            ITemporaryDocumentsStore tempStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            if (isAttachment)
            {
                foreach (var attach in Email.Attachments)
                {
                    using (var exportAttach = new MemoryStream())
                    {
                        attach.Save(exportAttach);
                        // Rewinds after saving so the store gets the stream from its start.
                        // ToArray copies the whole buffer regardless of position.
                        exportAttach.Seek(0, SeekOrigin.Begin);
                        var newDoc = new tDocument();
                        newDoc.sDocument = attach.FileName;
                        newDoc.oDocument = exportAttach.ToArray();
                        new FileExtensionContentTypeProvider().TryGetContentType(attach.FileName, out string contentType);
                        // Unknown extensions fall back to the generic binary content type.
                        newDoc.sDocumentContentType = contentType ?? "application/octet-stream";
                        tempStore.Add(UniqueUploadId, newDoc, exportAttach);
                    }
                }
            }
            else
            {
                string contentId;
                foreach (LinkedResource res in Email.Resources)
                {
                    if (res.ContentId != null)
                    {
                        contentId = "cid:" + res.ContentId.Id; //"cid:image001.png@01D8667B.55E0EFF0"

                        using (var exportAttach = new MemoryStream())
                        {
                            res.Save(exportAttach);
                            exportAttach.Seek(0, SeekOrigin.Begin);
                            var newDoc = new tDocument();
                            newDoc.sDocument = res.FileName;
                            newDoc.oDocument = exportAttach.ToArray();
                            new FileExtensionContentTypeProvider().TryGetContentType(res.FileName, out string contentType);
                            newDoc.sDocumentContentType = contentType ?? "application/octet-stream";

                            // Resources the body never references are skipped and do not become
                            // documents.
                            if (Email.BodyHtml.Contains(contentId))
                            {
                                Guid docGuid = tempStore.Add(UniqueUploadId, newDoc, exportAttach);
                                Email.BodyHtml = Email.BodyHtml.Replace(contentId, "[$cid:" + docGuid.ToString() + "$]");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Everything up to the commit runs in one transaction. The message is reloaded from the
        /// database instead of using the bound Email, so the form supplies only ticket fields and
        /// the requester choice.
        /// </summary>
        public void Execute()
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                LoadEmailFromDb();

                // Separate upload id for inline body images, kept apart from the attachments'
                // upload id. Both ids are passed to PrepareHtmlMessageForAPI below.
                Guid uniqueUploadIdBody = Guid.NewGuid();

                if (Attachments != null)
                    Attachments.Validate();

                SaveDocumentsIntoStore(Attachments.UniqueUploadId, true);

                string emailsTo;

                // An unregistered requester is recorded as the guest person. Otherwise the person
                // chosen in the form, SectionRequesterId, becomes the requester and the name
                // column is taken from that record.
                if (UnregisteredUser)
                {
                    liHdTicketUserPersonId = tPerson.GetGuestPersonId();
                }
                else
                {
                    liHdTicketUserPersonId = SectionRequesterId;
                    var sender = tPerson.Get(liHdTicketUserPersonId);
                    sHdTicketUser = sender != null ? sender.sPerson : null;
                }

                // Must run before the body is read below, because it rewrites cid references in
                // Email.BodyHtml.
                SaveDocumentsIntoStore(uniqueUploadIdBody, false);

                emailsTo = string.Join(";", Email.To.Select(p => p.DisplayName + " <" + p.Address + ">"));
                string emailsCc = string.Join(";", Email.CC.Select(p => p.DisplayName + " <" + p.Address + ">"));
                // With neither To nor CC addresses, the current user's e-mail becomes the To list.
                if (string.IsNullOrEmpty(emailsTo) && string.IsNullOrEmpty(emailsCc))
                {
                    emailsTo = PersonPrincipal.CurrentPerson.sPersonEmail;
                }

                int messageLength = 4000;  //in DB: sHdTicketMailTo varchar(4000) NULL | sHdTicketMailCc varchar(4000) NULL
                // Cuts the list to 3999 characters, then back to the last semicolon so no address
                // is left half-written. Example: a 4200-character list keeps its first 3999
                // characters and then drops everything from the final ';' within them.
                if (emailsTo?.Length > messageLength)
                {
                    emailsTo = emailsTo.Substring(0, messageLength - 1);
                    int trimEnd = emailsTo.LastIndexOf(';');
                    emailsTo = emailsTo.Substring(0, trimEnd);
                }

                if (emailsCc?.Length > messageLength)
                {
                    emailsCc = emailsCc.Substring(0, messageLength - 1);
                    int trimEnd = emailsCc.LastIndexOf(';');
                    emailsCc = emailsCc.Substring(0, trimEnd);
                }

                string emailBody = Email.BodyHtml;
                // A message without an HTML body gets an empty paragraph as its description.
                if (emailBody is null)
                {
                    emailBody = "<p></p>";
                }

                tPerson personFrom = null;
                // The act author is the unique person with the sender's address. With no match, a
                // guest person is used, carrying the sender's address and display name.
                MailAddress mail = Email.From.FirstOrDefault();
                if (mail != null)
                {
                    personFrom = tPerson.GetUnique(mail.Address);
                }
                if (personFrom == null)
                {
                    personFrom = tPerson.GetGuest();
                    if (mail != null)
                    {
                        personFrom.sPersonEmail = mail.Address;
                        personFrom.sPerson = mail.DisplayName;
                    }
                }

                // The ticket is created with rights and required-column checks skipped. The
                // starting act records the recipients, the Message-ID cut to 254 characters, and
                // the received date in UTC, or the Date header when no received date is present.
                var model = new NewTicketModel
                {
                    Ticket = ToApiTicket(),
                    Description = emailBody.PrepareHtmlMessageForAPI(Attachments.UniqueUploadId, uniqueUploadIdBody),
                    InitialActModel = new InitialActSettings()
                    {
                        ActTo = emailsTo,
                        ActCc = emailsCc,
                        MessageId = Email.MessageId != null ? Mimerex.Global.StringLib.Trunc(Email.MessageId.ToString().Trim(), 254) : null,
                        StartingMailAct = true,
                        ActKind = Mimerex.API.Common.Model.Database.tActKind.ActKind.MailIncome,
                        ActAuthor = Mappers.Common.PersonMapper.ToApiPerson(personFrom),
                        ActCreated = (Email.ReceivedDate ?? Email.Date).UniversalTime,
                        RemoveServiceMail = false
                    },
                    IgnoreRequiredColumns = true,
                    InsertToMainSolverServiceUsage = true,
                    IgnoreRights = true
                };

                API.SD.Ticket.Create(model);

                // Copies the ids assigned by the API back onto this model.
                iHdTicketId = model.Ticket.iHdTicketId;
                liHdTicketStartingActId = model.Ticket.liHdTicketStartingActId;

                // The system act's texts are taken in the section's language.
                string description = Localization.ResourceManager.GetString("CreateByEmailLoad", Section.SectionLanguage());
                string eventMessage = Localization.ResourceManager.GetString("TicketCreation", Section.SectionLanguage());
                var desDoc = description.PrepareHtmlMessageForAPI();

                Act.Create(iHdTicketId, eventMessage, desDoc, PersonPrincipal.CurrentPersonId, null, Mimerex.API.Common.Model.Database.tActKind.ActKind.System, new ActCreateSettings() { IgnoreRights = true });

                // The commit comes before the cleanup, so the delete below runs outside the
                // transaction. It removes this message and also any stored message created more
                // than a day ago.
                scope.CommitTransaction();

                //Cleanup email from db
                scope.Connection.Execute("DELETE FROM ReceivedMessage WHERE id = @EmailId OR Created < GETDATE()- 1", new { EmailId = EmailId });
            }
        }
    }
}
