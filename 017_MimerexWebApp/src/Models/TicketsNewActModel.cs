using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD.Ticket;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using static Mimerex.API.Common.Model.Database.tActKind;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Model for creating new acts (notes or messages) in tickets.
    /// </summary>
    public class TicketsNewActModel : TicketsActionModel
    {
        #region Model for message (of type Mimerex.API.Common.Model.Database.tActKind.ActKind.Email)

        /// <summary>
        /// Email addresses (and names) where the message should be sent to.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.Localization), Name="To")]
        public string RecipientsTo { get; set; }

        /// <summary>
        /// Email addresses (and names) where "carbon copy" of the email should be sent.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.Localization), Name = "Copy")]
        public string RecipientsCc { get; set; }

        /// <summary>
        /// The ticket subject
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.Localization), Name = "Subject")]
        public string Subject { get; set; }

        /// <summary>
        /// The message text
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.Localization), Name = "Text")]
        public string Text { get; set; }

        /// <summary>
        /// Attachments for the tickets
        /// </summary>
        public AttachmentsModel Attachments { get; set; }

        /// <summary>
        /// Person used for navigation
        /// </summary>
        public SharedPersonModel SharedPerson { get; set; }

        /// <summary>
        /// Unique ID for uploading (and then assigning) attachments
        /// </summary>
        public Guid UniqueUploadId { get; set; }

        /// <summary>
        /// Helper model for Url
        /// </summary>
        public UrlHelper Url { get; set; }

        /// <summary>
        /// Determines, whether the message is or should not be formated as HTML
        /// </summary>
        public bool IsHtml { get; set; }

        /// <summary>
        /// Determines, whether the user has already read the message
        /// </summary>
        public bool UserRead { get; set; }

        public int FirstRecipientToId { get; set; }

        /// <summary>
        /// Warning message, that is send depend od the situation e.g. "Not all messages could have been send, because of email format"
        /// </summary>
        public string Wmessage { get; set; }

        /// <summary>
        /// Determines, whether to wait for reply (yes=true / no=false)
        /// </summary>
        public bool WaitForReply { get; set; }

        public bool? WaitForUser { get; set; }

        /// <summary>
        /// HTML head of the original message
        /// </summary>
        public string OriginalMsgHead { get; set; }

        /// <summary>
        /// Determines, whether prohibited attachments have been removed automatically
        /// </summary>
        public bool ProhibitedAttachmentRemoved { get; set; }

        /// <summary>
        /// Determines, whether the message should be marked as important
        /// </summary>
        public bool Important { get; set; }

        /// <summary>
        /// Determines, whether the message is request for solution
        /// </summary>
        public bool RequestSolution { get; set; }

        /// <summary>
        /// Act type: message or note
        /// </summary>
        public ActKind Type { get; set; }

        public bool CanSetActMark
        {
            get
            {
                foreach (var tik in TicketList)
                {
                    if (!PersonPrincipal.CurrentPerson.HaveTicketRole(tik.iHdTicketId, null, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson
                        .TicketRoles.SectionManager | tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketApprovalAuthority | tPerson.TicketRoles.SectionExceptionalSolver | tPerson.TicketRoles.TicketSolverGroupMember))
                        return false;
                }

                return true;
            }
        }

        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.Localization), Name = "DateTime")]
        public CustomDateTimeModel DatetimeOfCreate { get; set; }

        public int? liActFromPersonId { get; set; }

        public bool ShowAsNote
        {
            get { return ActKind.ticketTransfer == Type; }
        }

        public bool ShowAsMessage
        {
            get { return ActKind.Email == Type; }
        }

        #endregion

        #region constructors

        public TicketsNewActModel()
            : base()
        {
            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
            ProhibitedAttachmentRemoved = false;
        }

        /// <summary>
        /// Creates a new "Message" or "Note" model, that allows to create new "Message" or "Note" acts.
        /// </summary>
        /// <param name="ticketIds">Ticket numbers as string (separated by "," string of numbers)</param>
        /// <param name="type">Type of the act: message or note</param>
        public TicketsNewActModel(string ticketIds, ActKind type)
            : base(ticketIds, FillTicketList.All)
        {
            if (TicketList == null || TicketList.Count == 0) return;
            Type = type;

            Cost = new WorkTimeCostModel();
            Attachments = new AttachmentsModel();
            SharedPerson = new SharedPersonModel(PersonPrincipal.CurrentPerson);

            Subject = Type == tActKind.ActKind.Email ? Resources.Localization.MarkForTicketMessageTag : string.Empty;
            ProhibitedAttachmentRemoved = false;
            liActFromPersonId = PersonPrincipal.CurrentPersonId;
            DatetimeOfCreate = new CustomDateTimeModel(DateTime.UtcNow, true);

            UniqueUploadId = Guid.NewGuid();
            FirstRecipientToId = 0;
            IsHtml = true;
            UserRead = false;
            Text = "";
            WaitForReply = true;
            if (Type == tActKind.ActKind.Email)
            {
                Text = string.IsNullOrEmpty(Signature) ? "" : "$$--signature--$$";
                Text = StringLib.HtmlEncode2(Text, true);
                
                Text = TicketLink + Text;
                Text = "<br /> " + Text;

                Text = Text.Replace("$$--signature--$$", "<div id=\"mimerex-signature\">" + Signature + "</div>");

                Text = Infrastructure.AttachmentHelper.InsertIntextImageTemporaryToHtml(Text, UniqueUploadId);
            }

            
        }

        #endregion
        public string TicketLink
        {
            get { return $"<br><em>{Resources.Localization.ThisMessageReferences} {Mimerex.Global.StringLib.HtmlEncode2(Mimerex.WebApp.Resources.Localization.MarkForTicketMessageTag, true)}</em>.<br>"; }
        }

        public bool SomeNotesWerentSaved { get; internal set; }

        /// <summary>
        /// Creates new "Note" acts in tickets.
        /// </summary>
        public void ExecuteNewAct()
        {
            Attachments?.Validate();

            var mail = HtmlHelperExtensions.PrepareHtmlMessageForAPI(Text, Attachments.UniqueUploadId, UniqueUploadId);
            var cost = Cost.SplitToMultipleTickets(this.TicketList.Count);
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                foreach (var hdt in TicketList)
                {

                    if (PersonPrincipal.CurrentPerson.IsOnlyTicketAnyRequesterRole(hdt.iHdTicketId))
                    {
                        SomeNotesWerentSaved = true;
                        continue;
                    }
                    var showToRequester = new bool?(false);
                    bool? waitingForUser = null;
                    if (PersonPrincipal.CurrentPerson.HaveTicketRole(hdt.iHdTicketId, null, Mimerex.WebApp.Models.Database.tPerson.TicketRoles.SectionSolver | Mimerex
                        .WebApp.Models.Database.tPerson.TicketRoles.SectionOperator | Mimerex.WebApp.Models.Database.tPerson.TicketRoles.SectionManager | Mimerex.
                        WebApp.Models.Database.tPerson.TicketRoles.TicketSolver | Mimerex.WebApp.Models.Database.tPerson.TicketRoles.TicketSolverGroupMember))
                    {
                        showToRequester = new bool?(UserRead);
                        waitingForUser = WaitForUser;
                    }
                    API.Common.Model.Database.ActMark.ActMarkId? actMark = null;

                    if (CanSetActMark && Important)
                    {
                        actMark = new API.Common.Model.Database.ActMark.ActMarkId?(API.Common.Model.Database.ActMark.ActMarkId.Important);
                    }
                    else if (CanSetActMark && RequestSolution)
                    {
                        actMark = new API.Common.Model.Database.ActMark.ActMarkId?(API.Common.Model.Database.ActMark.ActMarkId.RequestSolution);
                    }

                    var settings = new ActCreateSettings()
                    {
                        ActCreated = DatetimeOfCreate.Value,
                        ActMark = actMark,
                        Cost = cost?.ToApiCostModel(),
                        WaitingForUser = waitingForUser,
                        ShowToRequester = showToRequester
                    };

                    // Each ticket's act stores its own copies of the files: a text model saves its
                    // attachments only once.
                    Act.Create(hdt.iHdTicketId, Subject, new API.Common.Model.HtmlTextModel(mail.HtmlText, mail.Attachments), liActFromPersonId ?? PersonPrincipal.CurrentPersonId, null, Type, settings);
                    
                }

                scope.CommitTransaction();
            }

        }

        /// <summary>
        /// Creates new "Messages" in tickets.
        /// </summary>
        public void ExecuteMessage()
        {
            Attachments?.Validate();

            WorkTimeCostModel cost = null;
            if (this.Cost != null)
            {
                cost = Cost.SplitToMultipleTickets(this.TicketList.Count);
            }
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                foreach (var hdt in TicketList)
                {
                    string recipientsTo = RecipientsTo;
                    string subject = Subject;
                    string recipientsCc = RecipientsCc;
                    if (!string.IsNullOrEmpty(Subject) && Subject.Contains(Resources.Localization.MarkForTicketMessageTag))
                    {
                        subject = Subject.Replace(Resources.Localization.MarkForTicketMessageTag, hdt.sHdTicketMessageTag);
                    }
                    ReplaceRequesterMark(ref recipientsTo, hdt);
                    ReplaceSolverMark(ref recipientsTo, hdt);
                    ReplaceSolverMark(ref recipientsCc, hdt);
                    ReplaceRequesterMark(ref recipientsCc, hdt);
                    bool toCorrect = Message.ParseMultiAndValidate(recipientsTo ?? string.Empty).Item2;
                    bool ccCorrect = Message.ParseMultiAndValidate(recipientsCc ?? string.Empty).Item2;
                    if ((!string.IsNullOrEmpty(recipientsTo) || !string.IsNullOrEmpty(recipientsCc)) && toCorrect && ccCorrect)
                    {
                        API.Common.Model.Database.ActMark.ActMarkId? mark2 = null;
                        if (CanSetActMark && Important)
                        {
                            mark2 = new API.Common.Model.Database.ActMark.ActMarkId?(API.Common.Model.Database.ActMark.ActMarkId.Important);
                        }
                        else if (CanSetActMark && RequestSolution)
                        {
                            mark2 = new API.Common.Model.Database.ActMark.ActMarkId?(API.Common.Model.Database.ActMark.ActMarkId.RequestSolution);
                        }
                        var actHtmlBackup = GetTextForTicket(hdt);
                        var htmlTextModel = HtmlHelperExtensions.PrepareHtmlMessageForAPI(actHtmlBackup, Attachments.UniqueUploadId, UniqueUploadId);
                        var settings = new SendMessageSettingsModel
                        {
                            Cost = cost?.ToApiCostModel(),
                            RecipientsTo = recipientsTo,
                            RecipientsCc = recipientsCc,
                            WaitForReply = WaitForReply,
                            UserRead = UserRead,
                            ActMark = mark2
                        };
                        int personId = PersonPrincipal.Current.IsShared ? SharedPerson.GetSharedPerson().iPersonId : PersonPrincipal.CurrentPersonId;
                        Message.Send(hdt.iHdTicketId, subject, personId, htmlTextModel, settings);

                    }
                }

                scope.CommitTransaction();
            }
        }

        /// <summary>
        /// Generates the text if the message is to send individually to tickets depending
        /// on the ticket variables (@ticketnumber).
        /// </summary>
        /// <param name="hdt">Ticket to create the individual text with.</param>
        /// <returns>Replaced text with variables resolved.</returns>
        private string GetTextForTicket(tHdTicket hdt)
        {
            return Text.Replace(Mimerex.Global.StringLib.HtmlEncode2(Mimerex.WebApp.Resources.Localization.MarkForTicketMessageTag, true), hdt.GetHtmlLink());
        }

        /// <summary>
        /// Executes the action of creating new "Note" acts or new "Message" acts in tickets.
        /// Checks the Type of the new message and executes either the Note creation or the Message creation and sending.
        /// </summary>
        public override void Execute()
        {
            if (Type == tActKind.ActKind.Email)
            {
                ExecuteMessage();
            }
            else
            {
                ExecuteNewAct();
            }

        }

        private void ReplaceRequesterMark(ref string replaceIn, tHdTicket hdt)
        {
            if (!string.IsNullOrEmpty(replaceIn) && replaceIn.Contains(Resources.Localization.MarkRequester))
            {
                if (string.IsNullOrEmpty(hdt.sHdTicketUserEmail) && string.IsNullOrEmpty(hdt.UserEmail2))
                {
                    ReplaceWithEmptyStringAndSetWarning(ref replaceIn, Resources.Localization.MarkRequester);
                    return;
                }
                string target = hdt.sHdTicketUserEmail != null ? hdt.sHdTicketUserEmail : hdt.UserEmail2;
                replaceIn = replaceIn.Replace(Resources.Localization.MarkRequester, hdt.sHdTicketUser + " <" + target + ">");
            }

        }

        private void ReplaceSolverMark(ref string replaceIn, tHdTicket hdt)
        {
            if (!string.IsNullOrEmpty(replaceIn) && replaceIn.Contains(Resources.Localization.MarkSolver))
            {
                if (hdt.SolverPerson == null || string.IsNullOrEmpty(hdt.SolverPerson.Email2) && string.IsNullOrEmpty(hdt.SolverPerson.sPersonEmail))
                {
                    ReplaceWithEmptyStringAndSetWarning(ref replaceIn, Resources.Localization.MarkSolver);
                    return;
                }
                string target = hdt.SolverPerson.sPersonEmail != null ? hdt.SolverPerson.sPersonEmail : hdt.SolverPerson.Email2;
                replaceIn = replaceIn.Replace(Resources.Localization.MarkSolver, hdt.SolverPerson.sPerson + " <" + target + ">");
            }

        }

        private void ReplaceWithEmptyStringAndSetWarning(ref string replaceIn, string replace)
        {
            string[] semicolonSeparatedRecipients = replaceIn.Split(';');
            replaceIn = string.Join(";", semicolonSeparatedRecipients.Where(t => !t.Equals(replace)));
            Wmessage = Resources.Localization.WarningCoudntSendAllMessages;
        }

     

    }
}
