/*
 * Turns raw received emails stored in the ReceivedMessage table into service-desk tickets. The
 * constructor that takes a comma-separated id string loads and parses each stored message and then
 * calls LoadValues. LoadValues prefills the subject and service, and decides whether each email's
 * own sender can act as requester. Otherwise it falls back to the current user. Execute parses the
 * id string posted back and reloads the emails. For each email it picks a requester in one of
 * three modes, copies attachments and inline images into the temporary document store, and creates
 * the ticket plus an automatic log act inside a per-email transaction. Finally it deletes the
 * processed rows. SenderPerson maps between a tPerson and the ticket's flattened requester fields
 * inherited from tHdTicket.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using Mimerex.API.Common.Model;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.Global;
using Microsoft.AspNetCore.StaticFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActKind = Mimerex.API.Common.Model.Database.tActKind.ActKind;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Inherits the ticket fields so that form-bound values reach the API through ToApiTicket in
    /// Execute.
    /// </summary>
    public class TicketsFromMailsModel : tHdTicket
    {
        /// <summary>
        /// Backing field that the SenderPerson getter overwrites with a fresh snapshot on every
        /// read.
        /// </summary>
        private tPerson _senderPerson;

        /// <summary>
        /// Overridden only to attach a localized display label; the value is still stored in the
        /// base class.
        /// </summary>
        [Display(Name = "Requester", ResourceType = typeof(Localization))]
        public override int liHdTicketUserPersonId { get => base.liHdTicketUserPersonId; set => base.liHdTicketUserPersonId = value; }

        [Display(Name = "Service", ResourceType = typeof(Localization))]
        public override int liHdTicketHdSectionId { get => base.liHdTicketHdSectionId; set => base.liHdTicketHdSectionId = value; }

        /// <summary>
        /// When set and sender mode is off, Execute makes the guest person the requester of every
        /// ticket.
        /// </summary>
        [Display(Name = "UnregisteredUser", ResourceType = typeof(Localization))]
        public bool UnregisteredUser { get; set; }
        /// <summary>
        /// Execute copies mailSender into this at the start of each email; true means that email's
        /// own sender becomes the requester.
        /// </summary>
        public bool UnregisteredSender { get; set; }
        public bool UnregisteredCreator { get; set; }

        /// <summary>
        /// Parsed messages, appended in the same order as EmailIds by LoadEmailFromDb.
        /// </summary>
        public List<MailMessage> Emails { get; set; }
        public List<int> EmailIds { get; set; }
        /// <summary>
        /// One entry per email, holding the sender's first From address and the matched person id,
        /// or 0 when no person matches.
        /// </summary>
        public List<Sender> SenderAddresses { get; set; }

        /// <summary>
        /// Stays true only when every email's sender is a registered person who is a requester of
        /// the selected service.
        /// </summary>
        public bool mailSender { get; set; }
        /// <summary>
        /// Carries the ids through the form. For example, ids [3,7] are joined as "3, 7", and
        /// int.Parse accepts the leading space left after splitting on ','.
        /// </summary>
        public string stringEmailIds { get; set; }
        /// <summary>
        /// Requester used by Execute's default branch; LoadValues initialises it to the current
        /// user.
        /// </summary>
        public int SectionRequesterId { get; set; }

        /// <summary>
        /// The getter builds a new tPerson from the ticket's requester fields on each read and
        /// resolves the account id from the company name. The setter copies a person back into
        /// those fields.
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
                    sPersonCompany = sHdTicketUserCompany,
                };
                return _senderPerson;
            }
            set
            {
                // A null person resets the requester to the guest person and clears every copied
                // contact field.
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

                // Ids of 0 or below are treated as no registered person, so the guest id is used
                // instead.
                if (value.iPersonId > 0)
                    liHdTicketUserPersonId = value.iPersonId;
                else
                    liHdTicketUserPersonId = tPerson.GetGuestPersonId();

                sHdTicketUser = value.sPerson;
                // The account name is used only when sPersonCompany is null, because a non-null
                // sPersonCompany overwrites it a few lines below.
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
                if (value.sPersonCompany != null)
                    sHdTicketUserCompany = value.sPersonCompany;
            }
        }

        [Display(Name = "Subject", ResourceType = typeof(Localization))]
        public override string sHdTicket { get => base.sHdTicket; set => base.sHdTicket = value; }

        /// <summary>
        /// Pairs an email's first From address with the person id found for it, or 0 when none is
        /// found.
        /// </summary>
        public class Sender
        {
            public int PersonId { get; set; }
            public string Address { get; set; }

            public Sender(int personId, string address)
            {
                PersonId = personId;
                Address = address;
            }
        }

        /// <summary>
        /// Creates the lists up front so that later Add calls and LoadValues never meet a null
        /// collection.
        /// </summary>
        public TicketsFromMailsModel()
            : base()
        {
            Emails = new List<MailMessage>();
            EmailIds = new List<int>();
            SenderAddresses = new List<Sender>();
        }

        /// <summary>
        /// A non-numeric id makes int.Parse throw before anything loads. LoadValues needs at least
        /// one email to have been loaded.
        /// </summary>
        public TicketsFromMailsModel(string selectedEmailIds) : this()
        {
            EmailIds = selectedEmailIds.Split(',').Select(int.Parse).ToList();
            foreach (var emailId in EmailIds)
            {
                LoadEmailFromDb(emailId);
            }
            LoadValues();
        }

        /// <summary>
        /// Prefills the form. Sender mode (mailSender) survives only if every email passes the
        /// requester check; otherwise the current user becomes the requester.
        /// </summary>
        public void LoadValues()
        {
            UnregisteredSender = false;
            // Takes the subject from the first email, so an empty Emails list throws here.
            this.sHdTicket = Emails[0].Subject;
            stringEmailIds = string.Join(", ", EmailIds.ToArray());
            mailSender = true;
            // The current user's last used service; 0 means none, and that alone turns sender mode
            // off below.
            liHdTicketHdSectionId = tPerson.GetLastUsedService(PersonPrincipal.CurrentPersonId);
            foreach (var email in this.Emails)
            {
                // Only the first From address of each email is checked.
                int? resultPersonId = IsRegisteredUser(email.From.First().Address);
                // One failing email clears mailSender for the whole batch. For example, with two
                // emails whose second sender is unknown, mailSender ends false.
                if (resultPersonId == null || liHdTicketHdSectionId == 0 || !tPerson.IsSectionRequester(resultPersonId.Value, liHdTicketHdSectionId))
                {
                    mailSender = false;
                }
                SenderAddresses.Add(new Sender(resultPersonId.GetValueOrDefault(), email.From.First().Address));
            }

            // Assigning through the setter copies the current user's data into the ticket fields;
            // the getter then rebuilds a person from those fields to read back the id.
            if (!mailSender)
            {
                SenderPerson = tPerson.Get(PersonPrincipal.CurrentPersonId);
                liHdTicketUserPersonId = SenderPerson.iPersonId;
            }
            SectionRequesterId = PersonPrincipal.CurrentPersonId;
        }

        /// <summary>
        /// Returns the first person whose primary or secondary email matches, or null when no row
        /// matches. Because LIKE is used, any % or _ in the address acts as a wildcard.
        /// </summary>
        public int? IsRegisteredUser(string email)
        {
            using (var connScope = ConnectionScope.Get())
            {
                return connScope.Connection.QueryFirstOrDefault<int?>(
                    "SELECT iPersonId FROM tPerson WHERE sPersonEmail LIKE @email OR Email2 LIKE @email",
                    new { email });
            }
        }

        /// <summary>
        /// Reads the stored raw message bytes, parses them with Rebex and appends the result to
        /// Emails. A missing or empty row throws with a localized message, and QuerySingleOrDefault
        /// also throws if the id matches several rows.
        /// </summary>
        public void LoadEmailFromDb(int emailId)
        {
            byte[]? emailBytes;
            using (var connScope = ConnectionScope.Get())
            {
                emailBytes = connScope.Connection.QuerySingleOrDefault<byte[]>(
                    "SELECT EmlMail FROM ReceivedMessage WHERE id = @emailId",
                    new { emailId });

                if (emailBytes != null && emailBytes.Length > 0)
                {
                    var email = new MailMessage();
                    email.Load(emailBytes);

                    // Subjects are normalised by StringLib.TrimSubjectAbbreviations only when
                    // non-empty.
                    if (!string.IsNullOrEmpty(email.Subject))
                        email.Subject = StringLib.TrimSubjectAbbreviations(email.Subject);

                    Emails.Add(email);
                }
                else
                {
                    throw new Exception(Localization.OALoadEmailsFromDbException);
                }
            }
        }

        /// <summary>
        /// Works in two modes. With isAttachment set, every attachment is stored under
        /// UniqueUploadId and the HTML is left alone. Otherwise only inline resources with a
        /// Content-ID that the HTML actually references are stored, and each "cid:img1" reference
        /// becomes "[$cid:&lt;new document guid&gt;$]". The rewritten HTML is stored back on the
        /// message and also returned.
        /// </summary>
        public string SaveDocumentsIntoStore(Guid UniqueUploadId, MailMessage Email, bool isAttachment)
        {
            var documentsStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            if (isAttachment)
            {
                foreach (var attachment in Email.Attachments)
                {
                    using (MemoryStream? fs = new MemoryStream())
                    {
                        attachment.Save(fs);
                        // Rewinds the stream after Save so the store receives it positioned at the
                        // start.
                        fs.Seek(0, SeekOrigin.Begin);
                        var document = new tDocument();
                        document.sDocument = attachment.FileName;
                        document.oDocument = fs.ToArray();
                        new FileExtensionContentTypeProvider().TryGetContentType(attachment.FileName, out string? contentType);
                        // Falls back to a generic binary type when the file extension has no known
                        // mapping.
                        document.sDocumentContentType = contentType ?? "application/octet-stream";
                        documentsStore.Add(UniqueUploadId, document, fs);
                    }
                }
            }
            else
            {
                foreach (var resource in Email.Resources)
                {
                    if (resource.ContentId != null)
                    {
                        string cid = "cid:" + resource.ContentId.Id;
                        using (MemoryStream? fs = new MemoryStream())
                        {
                            resource.Save(fs);
                            fs.Seek(0, SeekOrigin.Begin);
                            var document = new tDocument();
                            document.sDocument = resource.FileName;
                            document.oDocument = fs.ToArray();
                            new FileExtensionContentTypeProvider().TryGetContentType(resource.FileName, out string? contentType);
                            document.sDocumentContentType = contentType ?? "application/octet-stream";
                            // Resources not referenced from the HTML body are not stored at all.
                            if (Email.BodyHtml.Contains(cid))
                            {
                                Guid uniqueDocumentId = documentsStore.Add(UniqueUploadId, document, fs);
                                Email.BodyHtml = Email.BodyHtml.Replace(cid, "[$cid:" + uniqueDocumentId.ToString() + "$]");
                            }
                        }
                    }
                }
            }
            return Email.BodyHtml;
        }

        /// <summary>
        /// Creates one ticket per selected email and returns the first email's From address. That
        /// address is captured even if that email is later skipped.
        /// </summary>
        public string? Execute()
        {
            string senderEmailAddress = null;

            using (var connScope = ConnectionScope.Get())
            {
                try
                {
                    // Any parse failure of the posted id string surfaces as an ArgumentException.
                    EmailIds = stringEmailIds.Split(',').Select(int.Parse).ToList();
                }
                catch (Exception)
                {
                    throw new ArgumentException();
                }

                foreach (var emailId in EmailIds)
                {
                    LoadEmailFromDb(emailId);
                }

                foreach (var email in Emails)
                {
                    // emaila adresa prvniho odesilatele
                    if (string.IsNullOrEmpty(senderEmailAddress))
                        senderEmailAddress = email.From.First().Address;

                    var model = new AttachmentsModel();

                    // Three requester modes follow: each email's own sender, the guest person, or
                    // the explicitly chosen SectionRequesterId.
                    UnregisteredSender = mailSender;
                    // In sender mode, an email whose sender is unknown or not a requester of the
                    // service is skipped without a ticket. Its row is still removed by the final
                    // DELETE, since that uses all EmailIds.
                    if (UnregisteredSender)
                    {
                        int? resultPersonId = IsRegisteredUser(email.From.First().Address);
                        if (resultPersonId == null || !tPerson.IsSectionRequester(resultPersonId.GetValueOrDefault(), this.liHdTicketHdSectionId))
                        {
                            continue;
                        }
                        SenderPerson = tPerson.Get(resultPersonId.GetValueOrDefault());
                        liHdTicketUserPersonId = SenderPerson.iPersonId;
                    }
                    else if (UnregisteredUser)
                    {
                        liHdTicketUserPersonId = tPerson.GetGuestPersonId();
                        if (!tPerson.IsSectionRequester(liHdTicketUserPersonId, liHdTicketHdSectionId))
                        {
                            throw new ValidationException("liHdTicketSectionId", Localization.RequesterHasNoSlaForService);
                        }
                    }
                    else
                    {
                        // The chosen requester must be a requester of the selected service;
                        // otherwise the batch stops with a validation error.
                        liHdTicketUserPersonId = SectionRequesterId;
                        tPerson person = tPerson.Get(this.liHdTicketUserPersonId);
                        this.sHdTicketUser = person?.sPerson;
                        // kontrola ze uzivatel ma Sekci ve Sluzbach kterou si chce zalozit
                        if (!tPerson.IsSectionRequester(liHdTicketUserPersonId, this.liHdTicketHdSectionId))
                        {
                            throw new ValidationException("liHdTicketSectionId", Localization.RequesterHasNoSlaForService);
                        }
                    }

                    // The transaction starts only after the requester checks pass, so a skipped or
                    // rejected email opens none. Each email gets its own transaction, committed
                    // after its log act.
                    connScope.BeginTransaction();
                    // Inline images get their own upload id, separate from the attachment upload
                    // id of the fresh AttachmentsModel. Both ids are passed to
                    // PrepareHtmlMessageForAPI below.
                    Guid emailDocumentsUniqueGuid = Guid.NewGuid();
                    string emailHtml = email.BodyHtml;
                    this.sHdTicket = email.Subject;
                    // Attachments are stored first; the second call stores the referenced inline
                    // images and yields the placeholder-rewritten HTML, which is what is kept.
                    emailHtml = SaveDocumentsIntoStore(model.UniqueUploadId, email, true);
                    emailHtml = SaveDocumentsIntoStore(emailDocumentsUniqueGuid, email, false);

                    // A message without an HTML body gets an empty paragraph as its description.
                    if (emailHtml == null)
                        emailHtml = "<p></p>";

                    // ziskani prijemcu
                    string mailTo_ = string.Join(";", email.To.Select(p => p.DisplayName + " <" + p.Address + ">").ToArray());
                    // Recipients are formatted as "Name <address>" and joined with ';'.
                    string mailToCopy_ = string.Join(";", email.CC.Select(p => p.DisplayName + " <" + p.Address + ">").ToArray());
                    // Recipient lists are capped at 4000 characters. For example, a 4100-character
                    // list is first cut to 3999 characters and then back to its last ';', so no
                    // address is left half-written.
                    int actToLength = 4000;
                    if (mailTo_.Length > actToLength)
                    {
                        mailTo_ = mailTo_[..(actToLength - 1)];
                        int lastIndex = mailTo_.LastIndexOf(';');
                        mailTo_ = mailTo_[..lastIndex];
                    }

                    if (mailToCopy_.Length > actToLength)
                    {
                        mailToCopy_ = mailToCopy_[..(actToLength - 1)];
                        int lastIndex = mailToCopy_.LastIndexOf(';');
                        mailToCopy_ = mailToCopy_[..lastIndex];
                    }

                    tPerson person_ = null;
                    // The initial act's author is the person found by the sender's address, or the
                    // guest person when there is no sender or no unique match.
                    MailAddress sender_ = email.From.FirstOrDefault();
                    if (sender_ != null)
                    {
                        person_ = tPerson.GetUnique(sender_.Address);
                    }
                    person_ = person_ ?? tPerson.GetGuest();

                    string displayName = sender_?.DisplayName;
                    // A registered author always shows under their stored name; a guest keeps the
                    // mail's display name unless that is blank.
                    if (!person_.bPersonGuest || string.IsNullOrWhiteSpace(displayName))
                        displayName = person_.sPerson;

                    // The message id is trimmed and truncated to 254 characters. The act time is
                    // the received date when present, else the Date header, converted to UTC.
                    var ticketModel = new NewTicketModel()
                    {
                        Ticket = this.ToApiTicket(),
                        Description = HtmlHelperExtensions.PrepareHtmlMessageForAPI(emailHtml, model.UniqueUploadId, emailDocumentsUniqueGuid),
                        InitialActModel = new InitialActSettings()
                        {
                            ActTo = mailTo_,
                            ActCc = mailToCopy_,
                            MessageId = email.MessageId != null ? StringLib.Trunc(email.MessageId.ToString().Trim(), 254) : null,
                            StartingMailAct = true,
                            ActAuthor = person_.ToApiPerson(),
                            ActKind = ActKind.Common,
                            ActCreated = (email.ReceivedDate ?? email.Date).UniversalTime,
                        },
                        IgnoreRequiredColumns = true,
                        InsertToMainSolverServiceUsage = true,
                    };

                    // After creation, ticketModel.Ticket carries the generated ticket and starting
                    // act ids, which are copied back next.
                    API.SD.Ticket.Create(ticketModel);

                    this.iHdTicketId = ticketModel.Ticket.iHdTicketId;
                    this.liHdTicketStartingActId = ticketModel.Ticket.liHdTicketStartingActId;

                    // Act zalozeni tiketu emailem
                    string actStringCreatedEmail = Localization.ResourceManager.GetString("CreateByEmailLoad", Section.SectionLanguage());
                    string actStringStateChange = Localization.ResourceManager.GetString("TicketCreation", Section.SectionLanguage());

                    HtmlTextModel actapiModel = HtmlHelperExtensions.PrepareHtmlMessageForAPI(actStringCreatedEmail);
                    ActCreateSettings actSettings = new ActCreateSettings();
                    actSettings.IgnoreRights = true;
                    // Adds an automatic log act authored by the current user; IgnoreRights lets it
                    // be written regardless of that user's act permissions.
                    API.SD.Act.Create(iHdTicketId, actStringStateChange, actapiModel, PersonPrincipal.CurrentPersonId, null, ActKind.AutomaticLog, actSettings);

                    connScope.CommitTransaction();
                }

                //smaz email po zpracovani v emailClientu
                connScope.Connection.Execute(@"DELETE FROM ReceivedMessage WHERE id IN @EmailIds OR Created < GETDATE()- 1", new { EmailIds });

                return senderEmailAddress;
            }
        }
    }
}
