/*
 * Maps one row of dbo.tHdSection for Dapper.Contrib. Each writable property name is also its
 * column name, so renaming a property changes the column that Dapper reads and writes. Insert and
 * Update cover every property except those marked [Write(false)]. The caller supplies the key; the
 * database does not generate it. The nullable ints and doubles let a row leave a setting unset,
 * which a non-nullable property cannot do.
 */
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Model.Database
{
    [Table("dbo.tHdSection")]
    public partial class tHdSection
    {
        public virtual bool bHdSectionDefault { get; set; }

        public virtual bool bHdSectionFolder { get; set; }

        public virtual bool bHdSectionHdTicketUserRead { get; set; }

        public virtual bool bHdSectionImapSsl { get; set; }

        public virtual bool bHdSectionMessageMarkRead { get; set; }

        public virtual bool bHdSectionMessageReadOnlyUnread { get; set; }

        public virtual bool bHdSectionMessageRemove { get; set; }

        public virtual bool CreateNewFollowingRequest { get; set; }

        public virtual int? CreateNewFollowingRequestToSection { get; set; }

        public virtual string CustomFeedbackUrl { get; set; }

        public virtual int? DefaultLanguageId { get; set; }

        public virtual int? DefaultTicketTemplateId { get; set; }

        public virtual string DefaultTimeZone { get; set; }

        public virtual string DescriptionFieldName { get; set; }

        public virtual string DescriptionHtml { get; set; }

        public virtual DateTime? dHdSectionRemoved { get; set; }

        public virtual string EwsClientId { get; set; }

        public virtual string EwsClientSecret { get; set; }

        public virtual string EwsServerName { get; set; }

        public virtual string EwsTenantId { get; set; }

        public virtual bool ForceUseSolverLicense { get; set; }

        public virtual bool GraphChangeNotificationEnabled { get; set; }

        public virtual bool GuestCanSeeTickets { get; set; }

        /// <summary>
        /// [Write(false)] keeps this out of Insert and Update, so setting it never changes the
        /// table; a query that returns a column of this name still fills it.
        /// </summary>
        [Write(false)]
        public virtual bool HasChildSections { get; set; }

        public virtual bool HomePage { get; set; }

        public virtual string IconName { get; set; }

        /// <summary>
        /// [ExplicitKey] makes Dapper.Contrib include iHdSectionId in the INSERT column list, so
        /// the id must be set before Insert; if it is left at 0, the row is written with id 0
        /// instead of getting a generated one.
        /// </summary>
        [ExplicitKey]
        public virtual int iHdSectionId { get; set; }

        public virtual int? ImapPort { get; set; }

        public virtual string Keywords { get; set; }

        public virtual string KnowledgeSharepointFolders { get; set; }

        public virtual int LibraryIconId { get; set; }

        /// <summary>
        /// This is nullable, so a section can carry no parent id at all, unlike the non-nullable
        /// ids such as TicketTypeId, which are written as 0 when unset.
        /// </summary>
        public virtual int? liHdSectionParentHdSectionId { get; set; }

        /// <summary>
        /// The localized texts and sHdSectionNonLocalized are read-only in the same way; to change
        /// what is stored, write the section's own text columns, such as sHdSection or
        /// mHdSectionDesc.
        /// </summary>
        [Write(false)]
        public virtual string LocalizedSection { get; set; }

        [Write(false)]
        public virtual string LocalizedSectionDesc { get; set; }

        [Write(false)]
        public virtual string LocalizedSectionDescriptionHtml { get; set; }

        [Write(false)]
        public virtual string LocalizedSectionShort { get; set; }

        public virtual int MailServerConnectionTypeId { get; set; }

        public virtual string mHdSectionDesc { get; set; }

        public virtual double? nHdSectionOrder { get; set; }

        public virtual double? nHdSectionUserReopenDays { get; set; }

        public virtual string ObjectsFieldName { get; set; }

        public virtual string sHdSection { get; set; }

        public virtual string sHdSectionEmail { get; set; }

        public virtual string sHdSectionHdTicketCustomWorkflowUrl { get; set; }

        public virtual string sHdSectionImapServer { get; set; }

        public virtual string sHdSectionMailboxLogin { get; set; }

        public virtual string sHdSectionMailboxPassword { get; set; }

        public virtual string sHdSectionMessageFolder { get; set; }

        public virtual string sHdSectionMessageTagPrefix { get; set; }

        public virtual string sHdSectionMessageTagSuffix { get; set; }

        public virtual string sHdSectionNewHdTicketUrl { get; set; }

        [Write(false)]
        public virtual string sHdSectionNonLocalized { get; set; }

        public virtual string sHdSectionPhone { get; set; }

        public virtual string sHdSectionShort { get; set; }

        public virtual string sHdSectionUserShowFields { get; set; }

        public virtual bool ShowInServiceCatalog { get; set; }

        public virtual int SlaRightsSectionId { get; set; }

        public virtual int? TargetHdSectionId { get; set; }

        public virtual string TicketNameTemplate { get; set; }

        public virtual int TicketTypeId { get; set; }

        public virtual int? TileColor { get; set; }

        public virtual int TileType { get; set; }

        public virtual bool UseDescriptionFieldName { get; set; }

        public virtual bool UseFeedback { get; set; }

        public virtual bool UserManagerCanReadTickets { get; set; }
    }
}
