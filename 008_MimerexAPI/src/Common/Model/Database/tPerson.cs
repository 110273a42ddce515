/*
 * Maps one row of dbo.tPerson for Dapper.Contrib and holds the role and rights enums used with
 * persons. Insert and Update write every property except Account, each under its own name as the
 * column. The database generates the key. Nullable ids such as liPersonManagerPersonId and
 * liPersonDelegatePersonId let a person have no manager or delegate.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tPerson")]
    public partial class tPerson
    {
        /// <summary>
        /// The values skip numbers (2, 3, 5, 8, 11, 12, 14, 15), so casting an arbitrary int, say
        /// 4, gives a value with no name; Enum.IsDefined tells the two apart.
        /// </summary>
        public enum GlobalRoles
        {
            WorkTime = 2,
            Administrator = 3,
            SoftwareManager = 5,
            AssetAdministrators = 8,
            AssetManagers = 11,
            HwAndSwDetectionsManagers = 12,
            AssetRelationsManagers = 14,
            AssetRelationsReaders = 15
        }

        /// <summary>
        /// Each member is its own bit, so rights combine with | and are tested with &amp;. For
        /// example, Read | Write | Delete is 7, all five together are 31, and (rights &amp; Move)
        /// != 0 tests a single right.
        /// </summary>
        [Flags]
        public enum NodeRights
        {
            Read = 1,
            Write = 2,
            Delete = 4,
            Move = 8,
            Create = 16
        }

        /// <summary>
        /// The values run without gaps from 1 to 16, so 0, the default of the enum, names no role.
        /// </summary>
        public enum TicketRoles
        {
            SectionRequester = 1,
            SectionReader = 2,
            SectionSolver = 3,
            SectionExceptionalSolver = 4,
            SectionOperator = 5,
            SectionManager = 6,
            TicketRequester = 7,
            TicketRequesterOrRequesterManager = 8,
            TicketRequestParticipant = 9,
            TicketRequestParticipantManager = 10,
            TicketFollower = 11,
            TicketSolver = 12,
            TicketSolverGroupMember = 13,
            TicketApprovalAuthority = 14,
            TicketReaderDueToParentTicket = 15,
            TicketReaderDueToSectionSla = 16
        }

        /// <summary>
        /// Its only member is Never, with value 0, so a default or zero-filled value reads as
        /// Never.
        /// </summary>
        public enum eAzureNotification
        {
            Never = 0
        }

        public virtual string AadAppClientId { get; set; }

        public virtual string AadAppTenantId { get; set; }

        /// <summary>
        /// [Write(false)] keeps the tAccount object out of the columns Dapper.Contrib writes, so
        /// setting it alone changes nothing in the table.
        /// </summary>
        [Write(false)]
        public virtual tAccount Account { get; set; }

        public virtual bool App { get; set; }

        public virtual string AzureAdObjectId { get; set; }

        public virtual int? AzureAdTenantId { get; set; }

        public virtual bool bHidden { get; set; }

        public virtual bool bPersonAccountDisabled { get; set; }

        public virtual bool bPersonGuest { get; set; }

        public virtual bool bPersonShared { get; set; }

        public virtual bool bPersonSystem { get; set; }

        public virtual int CsNodeId { get; set; }

        /// <summary>
        /// dPersonCreated is a non-nullable DateTime, so an object created without setting it is
        /// written as DateTime.MinValue, while dPersonRemoved can stay null.
        /// </summary>
        public virtual DateTime dPersonCreated { get; set; }

        public virtual DateTime? dPersonRemoved { get; set; }

        public virtual string Email2 { get; set; }

        public virtual int intPersonId { get; set; }

        public virtual int iPersonCountryCode { get; set; }

        /// <summary>
        /// [Key] marks iPersonId as database-generated, so Insert leaves it out; intPersonId above
        /// is an ordinary column that Insert writes.
        /// </summary>
        [Key]
        public virtual int iPersonId { get; set; }

        public virtual int? iPersonLocaleId { get; set; }

        public virtual bool IsFromAad { get; set; }

        public virtual bool IsOutOfOffice { get; set; }

        public virtual bool IsSample { get; set; }

        public virtual int? liAccountId { get; set; }

        public virtual int? liPersonDelegatePersonId { get; set; }

        public virtual int? liPersonManagerPersonId { get; set; }

        public virtual string LoginUpnOrSan { get; set; }

        public virtual string mPersonContact { get; set; }

        public virtual string mPersonNotes { get; set; }

        public virtual DateTime? OutOfOfficeSince { get; set; }

        public virtual DateTime? OutOfOfficeUntil { get; set; }

        public virtual int PersonBehaviorId { get; set; }

        public virtual string PersonEmail { get; set; }

        public virtual string PersonPortraitETag { get; set; }

        public virtual string PersonPortraitHash { get; set; }

        public virtual string Phone2 { get; set; }

        public virtual string RefreshToken { get; set; }

        public virtual string sAdDisplayName { get; set; }

        public virtual string SamAccountName { get; set; }

        public virtual string sFirstName { get; set; }

        public virtual string sLastName { get; set; }

        public virtual string sPerson { get; set; }

        public virtual string sPersonAdGuid { get; set; }

        public virtual string sPersonAdPath { get; set; }

        public virtual string sPersonCity { get; set; }

        public virtual string sPersonCompany { get; set; }

        public virtual string sPersonCountry { get; set; }

        public virtual string sPersonCountryAbbr { get; set; }

        public virtual string sPersonDepartment { get; set; }

        public virtual string sPersonEmail { get; set; }

        public virtual string sPersonLogin { get; set; }

        public virtual string sPersonMobile { get; set; }

        public virtual string sPersonOffice { get; set; }

        public virtual string sPersonPersonalNumber { get; set; }

        public virtual string sPersonPhone { get; set; }

        public virtual string sPersonPreferredLanguage { get; set; }

        public virtual string sPersonPswd { get; set; }

        public virtual string sPersonSID { get; set; }

        public virtual string sPersonUrgentEmail { get; set; }

        public virtual string sPersonWorkPosition { get; set; }

        public virtual string TeamsConversationId { get; set; }

        public virtual string TimeZone { get; set; }

        public virtual string TimeZoneWithFallback { get; set; }
    }
}
