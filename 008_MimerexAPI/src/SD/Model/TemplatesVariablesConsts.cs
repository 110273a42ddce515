/*
 * Collects the names of template placeholder variables as string constants, and adds an extension
 * that wraps a name into its placeholder form. Most constants equal their own identifier through
 * nameof, but some take a tHdTicket property name and a few are literals whose text differs from
 * the identifier. The class cannot be created, since its only constructor is private, so it serves
 * only as a holder of constants. TicketForeignInfoModel is a separate flat record of ticket
 * display strings.
 */
using Database = Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
    public sealed class TemplatesVariablesConsts
    {
        /// <summary>
        /// Each nameof here yields exactly the constant's own name, so ApprovalByForm equals
        /// "ApprovalByForm"; renaming a constant with a refactoring tool therefore also changes the
        /// placeholder text that templates contain.
        /// </summary>
        public const string ApprovalByForm = nameof(ApprovalByForm);
        public const string ApprovalByEmail = nameof(ApprovalByEmail);
        public const string ApprovalStepExpirationTime = nameof(ApprovalStepExpirationTime);
        public const string ApprovalStepCurrentApprovers = nameof(ApprovalStepCurrentApprovers);
        public const string CommentForApprover = nameof(CommentForApprover);
        public const string TicketID = nameof(TicketID);
        public const string MessageForRequester = nameof(MessageForRequester);
        public const string MessageForSolver = nameof(MessageForSolver);

        /// <summary>
        /// Constants in this block also equal their identifiers, so TicketMessageTag.Wrap() gives
        /// [$TicketMessageTag$].
        /// </summary>
        public const string TicketMessageTag = nameof(TicketMessageTag);
        public const string TicketMessageTagLink = nameof(TicketMessageTagLink);
        public const string OriginalMessage = nameof(OriginalMessage);
        public const string OriginalMessageSubject = nameof(OriginalMessageSubject);
        public const string OriginalMessageAttachmentList = nameof(OriginalMessageAttachmentList);
        public const string OriginalMessageAttachments = nameof(OriginalMessageAttachments);
        public const string TicketTitle = nameof(TicketTitle);
        public const string TicketUrl = nameof(TicketUrl);
        public const string FirstReactionDeadline = nameof(FirstReactionDeadline);
        public const string TicketDeadline = nameof(TicketDeadline);
        public const string TicketInfo = nameof(TicketInfo);
        public const string FeedbackUrl = nameof(FeedbackUrl);
        public const string FeedbackGeneralForm = nameof(FeedbackGeneralForm);

        /// <summary>
        /// A literal, not nameof: the identifier is TicketSla but the value is "TicketSLA" with
        /// uppercase SLA, so switching it to nameof would change the placeholder text.
        /// </summary>
        public const string TicketSla = "TicketSLA";

        public const string LatestImportantMessage = nameof(LatestImportantMessage);

        /// <summary>
        /// Requester placeholders; the trailing 2 in Email2 and PhoneToWork2 is part of the name,
        /// giving placeholders separate from Email and PhoneToWork.
        /// </summary>
        public const string TicketUserCompany = nameof(TicketUserCompany);
        public const string TicketUserOffice = nameof(TicketUserOffice);
        public const string TicketProcess = nameof(TicketProcess);
        public const string TicketRequesterEmail = nameof(TicketRequesterEmail);
        public const string TicketRequesterEmail2 = nameof(TicketRequesterEmail2);
        public const string TicketRequesterName = nameof(TicketRequesterName);
        public const string TicketRequesterMobile = nameof(TicketRequesterMobile);
        public const string TicketRequesterPhoneToWork = nameof(TicketRequesterPhoneToWork);
        public const string TicketRequesterPhoneToWork2 = nameof(TicketRequesterPhoneToWork2);
        public const string TicketRequesterOtherContacts = nameof(TicketRequesterOtherContacts);
        public const string TicketRequesterDepartment = nameof(TicketRequesterDepartment);
        public const string TicketRequesterPosition = nameof(TicketRequesterPosition);
        public const string TicketRequesterOffice = nameof(TicketRequesterOffice);
        public const string TicketRequesterManagerName = nameof(TicketRequesterManagerName);
        public const string TicketRequesterPersonalNumber = nameof(TicketRequesterPersonalNumber);
        public const string TicketRequesterAccountName = nameof(TicketRequesterAccountName);

        /// <summary>
        /// Solver placeholders mirror the requester block name for name, with Solver in place of
        /// Requester.
        /// </summary>
        public const string TicketSolverEmail = nameof(TicketSolverEmail);
        public const string TicketSolverEmail2 = nameof(TicketSolverEmail2);
        public const string TicketSolverName = nameof(TicketSolverName);
        public const string TicketSolverMobile = nameof(TicketSolverMobile);
        public const string TicketSolverPhoneToWork = nameof(TicketSolverPhoneToWork);
        public const string TicketSolverPhoneToWork2 = nameof(TicketSolverPhoneToWork2);
        public const string TicketSolverOtherContacts = nameof(TicketSolverOtherContacts);
        public const string TicketSolverDepartment = nameof(TicketSolverDepartment);
        public const string TicketSolverPosition = nameof(TicketSolverPosition);
        public const string TicketSolverOffice = nameof(TicketSolverOffice);
        public const string TicketSolverManagerName = nameof(TicketSolverManagerName);
        public const string TicketSolverPersonalNumber = nameof(TicketSolverPersonalNumber);
        public const string TicketSolverAccountName = nameof(TicketSolverAccountName);

        /// <summary>
        /// Service placeholders; like their neighbours, each equals its own identifier.
        /// </summary>
        public const string TicketService = nameof(TicketService);
        public const string TicketServicePhone = nameof(TicketServicePhone);
        public const string TicketServiceProcess = nameof(TicketServiceProcess);

        public const string ApprovalResultWithComment = nameof(ApprovalResultWithComment);
        public const string TicketStatus = nameof(TicketStatus);
        public const string CommentForRequester = nameof(CommentForRequester);

        /// <summary>
        /// nameof on a tHdTicket member yields only the member name, so this value is
        /// "sHdTicketGroup", not "Group". Renaming that property changes the placeholder.
        /// </summary>
        public const string Group = nameof(Database.tHdTicket.sHdTicketGroup);
        /// <summary>
        /// Unlike its neighbours Group and DeviceCode, Impact names itself, so its value is
        /// "Impact".
        /// </summary>
        public const string Impact = nameof(Impact);
        /// <summary>
        /// Like Group, DeviceCode takes the tHdTicket property name, so its value is
        /// "sHdTicketDeviceCode".
        /// </summary>
        public const string DeviceCode = nameof(Database.tHdTicket.sHdTicketDeviceCode);
        public const string Objects = nameof(Objects);
        public const string To = nameof(To);
        public const string Object = nameof(Object);
        public const string NodeCust = nameof(NodeCust);
        public const string ObjectsPath = nameof(ObjectsPath);
        public const string ObjectType = nameof(ObjectType);
        public const string Priority = nameof(Priority);
        /// <summary>
        /// Value is "RelatedAccountId", taken from the tHdTicket property, not "RelatedAccount";
        /// the same pattern gives "sHdTicketUser", "sHdTicketUserCompany" and
        /// "sHdTicketUserDepartment" for the next three.
        /// </summary>
        public const string RelatedAccount = nameof(Database.tHdTicket.RelatedAccountId);
        public const string Requester = nameof(Database.tHdTicket.sHdTicketUser);
        public const string RequesterCompany = nameof(Database.tHdTicket.sHdTicketUserCompany);
        public const string RequesterDepartment = nameof(Database.tHdTicket.sHdTicketUserDepartment);

        /// <summary>
        /// Value is "SLA".
        /// </summary>
        public const string Sla = "SLA";
        public const string Urgency = nameof(Urgency);

        /// <summary>
        /// Literal "SLAName" with uppercase SLA, distinct from Sla ("SLA") and TicketSla
        /// ("TicketSLA"), so the three never share a value.
        /// </summary>
        public const string SlaName = "SLAName";

        // Ticket Requested For
        public const string TicketRequestedForName = nameof(TicketRequestedForName);
        /// <summary>
        /// The requested-for block has the same thirteen fields as the requester and solver blocks,
        /// including Email2 and PhoneToWork2.
        /// </summary>
        public const string TicketRequestedForMobile = nameof(TicketRequestedForMobile);
        public const string TicketRequestedForEmail = nameof(TicketRequestedForEmail);
        public const string TicketRequestedForEmail2 = nameof(TicketRequestedForEmail2);
        public const string TicketRequestedForPhoneToWork = nameof(TicketRequestedForPhoneToWork);
        public const string TicketRequestedForPhoneToWork2 = nameof(TicketRequestedForPhoneToWork2);
        public const string TicketRequestedForOtherContacts = nameof(TicketRequestedForOtherContacts);
        public const string TicketRequestedForDepartment = nameof(TicketRequestedForDepartment);
        public const string TicketRequestedForPosition = nameof(TicketRequestedForPosition);
        public const string TicketRequestedForOffice = nameof(TicketRequestedForOffice);
        public const string TicketRequestedForManagerName = nameof(TicketRequestedForManagerName);
        public const string TicketRequestedForPersonalNumber = nameof(TicketRequestedForPersonalNumber);
        public const string TicketRequestedForAccountName = nameof(TicketRequestedForAccountName);

        /// <summary>
        /// Document, team alert, transfer and asset placeholders also equal their identifiers;
        /// MyDocumentsURL and MyAssetURL use uppercase URL, unlike TicketUrl and FeedbackUrl.
        /// </summary>
        public const string NotConfirmedDocuments = nameof(NotConfirmedDocuments);
        public const string MyDocumentsURL = nameof(MyDocumentsURL);

        public const string TeamAlertDays = nameof(TeamAlertDays);
        public const string FromPersonName = nameof(FromPersonName);
        public const string ToPersonName = nameof(ToPersonName);
        public const string Date = nameof(Date);
        public const string FromAlertDays = nameof(FromAlertDays);
        public const string ToAlertDays = nameof(ToAlertDays);
        public const string Text = nameof(Text);

        public const string TransferNumber = nameof(TransferNumber);
        public const string ComputerProductTable = nameof(ComputerProductTable);

        /// <summary>
        /// Alert1SentDate to Alert3SentDate are three fixed, separate placeholders, not a generated
        /// series.
        /// </summary>
        public const string Alert1SentDate = nameof(Alert1SentDate);
        public const string Alert2SentDate = nameof(Alert2SentDate);
        public const string Alert3SentDate = nameof(Alert3SentDate);
        public const string MyAssetURL = nameof(MyAssetURL);

        public const string DetectPeriod = nameof(DetectPeriod);
        public const string ComputerSwManager = nameof(ComputerSwManager);
        public const string ComputerSwManagersManager = nameof(ComputerSwManagersManager);

        public const string AlertNo = nameof(AlertNo);

        /// <summary>
        /// The private constructor together with sealed blocks both creating and subclassing;
        /// members are reached only as TemplatesVariablesConsts.Name.
        /// </summary>
        private TemplatesVariablesConsts()
        {
        }
    }

    public static class TemplateExtensions
    {
        /// <summary>
        /// Wraps a variable name in the [$ and $] delimiters, e.g. "TicketID".Wrap() returns
        /// "[$TicketID$]"; a null receiver gives "[$$]" because interpolation renders null as
        /// empty. The same delimiters frame the cid references handled in DocumentXmlModel.
        /// </summary>
        public static string Wrap(this string templateVariable)
        {
            return $"[${templateVariable}$]";
        }
    }

    /// <summary>
    /// Flat record of ticket display strings: solver name and email, priority, section, SLA name,
    /// first action text and state; it has no logic.
    /// </summary>
    public class TicketForeignInfoModel
    {
        public string SolverName { get; set; }
        public string SolverEmail { get; set; }
        public string TicketPriority { get; set; }
        public string SectionName { get; set; }
        public string SLAname { get; set; }
        public string FirstActText { get; set; }
        public string StateName { get; set; }
    }
}
