using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AI.Model;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.XmlExport;
using ColumnValue = Mimerex.API.SD.Model.XmlExport.ColumnValue;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Interface for working with sections.
    /// </summary>
    public interface ISectionRepository
    {
        /// <summary>
        /// Gets section by id.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>Section information</returns>
        tHdSection GetById(int sectionId);

        /// <summary>
        /// Gets sections by ids.
        /// </summary>
        /// <param name="ids">Ids of required sections</param>
        /// <returns>Sections</returns>
        IEnumerable<tHdSection> GetByIds(IEnumerable<int> ids);

        /// <summary>Get section by id.</summary>
        /// <param name="sectionId">Section ID</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Section information</returns>
        Task<tHdSection> GetByIdAsync(int sectionId, CancellationToken cancellationToken);

        /// <summary>
        /// Gets section by ticket id.
        /// </summary>
        /// <param name="ticketId">Ticket Id</param>
        /// <returns>Section</returns>
        tHdSection GetByTicketId(int ticketId);

        /// <summary>
        /// Gets sections.
        /// </summary>
        /// <returns>Sections</returns>
        IEnumerable<tHdSection> GetAll();

        /// <summary>
        /// Moves section to new direct parent.
        /// </summary>
        /// <param name="sectionId">Section id to move</param>
        /// <param name="newSectionParentId">Id of new parent</param>
        /// <returns>true if successful</returns>
        bool Move(int sectionId, int? newSectionParentId);

        /// <summary>
        /// Switches old style language settings to new.
        /// </summary>
        /// <param name="sectionId">Section id of repair</param>
        /// <returns>true if successful</returns>
        bool RepairName(int sectionId);

        /// <summary>
        /// Copys section including subsections and its content except tickets.
        /// </summary>
        /// <param name="sourceSectionId">Id of section to copy</param>
        /// <param name="destinationSectionId">Id of section to copy into, null is root</param>
        /// <param name="copyWithSubtree">Indicates copping of Subsections of Sources Section</param>
        /// <returns>Id of copy of source section</returns>
        int Copy(int sourceSectionId, int? destinationSectionId, bool copyWithSubtree);

        /// <summary>
        /// Gets all child sections ids including root.
        /// </summary>
        /// <param name="rootId">Id of root section, 0 is full tree</param>
        /// <returns>Ids of child sections including root</returns>
        IEnumerable<int> GetChildTreeIdsWithRoot(int rootId);

        /// <summary>
        /// Checks if section exists.
        /// </summary>
        /// <param name="sectionId">Id of section to check</param>
        /// <returns>Indicator of section existence</returns>
        bool Exists(int sectionId);

        /// <summary>
        /// Gets name of section according to selected language.
        /// </summary>
        /// <param name="sectionId">Id of section</param>
        /// <returns>Name of section</returns>
        string GetNameInItsLanguage(int sectionId);

        /// <summary>
        /// Check if section has ticket form or contact form columns.
        /// </summary>
        /// <param name="sectionId">Section Id</param>
        /// <param name="columns">Column names</param>
        /// <returns>True if section has any column</returns>
        bool HaveAnyColumn(int sectionId, IEnumerable<string> columns);

        /// <summary>
        /// Check if section has ticket form columns Impact or Urgency.
        /// </summary>
        /// <param name="sectionId">Section Id</param>
        /// <returns>True if section has any column</returns>
        bool IsShowingImpactOrUrgency(int sectionId);

        /// <summary>
        /// Get id of the only possible solver for the ticket and section pair.
        /// </summary>
        /// <param name="ticketId">Ticket Id</param>
        /// <param name="sectionId">Section Id</param>
        /// <returns><see cref="int"/> Id of the only person who could be assigned as the solver</returns>
        int GetOnlySolverId(int ticketId, int sectionId);

        /// <summary>
        /// Gets localized columns of tHdNewTicketFormColumns by section id.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>List of columns</returns>
        IEnumerable<NewTicketFormColumn> GetNewTicketFormColumns(int sectionId);

        /// <summary>
        /// Gets localized data from tHdNewTicketFormSections by section id.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>List of all new ticket form sections</returns>
        IEnumerable<NewTicketFormSection> GetNewTicketFormSections(int sectionId);

        /// <summary>
        /// Gets localized data from tHdNewTicketFormSections by section id.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>List of all new ticket form sections</returns>
        IEnumerable<NewTicketFormTextBlock> GetNewTicketFormTextBlocks(int sectionId);

        /// <summary>
        /// Gets email templates from database by section id.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>Email templates</returns>
        IEnumerable<tEmailTemplate> GetEmailTemplates(int sectionId);

        /// <summary>
        /// Gets notification setting by section id.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>Section and person</returns>
        tHdSectionPerson GetNotificationsSettings(int sectionId);

        /// <summary>
        /// Gets user or customer columns list with values.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>Dictionary with column name and value</returns>
        IDictionary<string, object> GetCustomColumnsValues(int sectionId);

        /// <summary>
        /// Gets direct child sections by parent id.
        /// </summary>
        /// <param name="parentId">Section ID</param>
        /// <returns>Child sections</returns>
        IEnumerable<tHdSection> GetDirectChildSections(int? parentId);

        /// <summary>
        /// Gets Form Script Extension by section id.
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        /// <returns>Script Extension</returns>
        FormScriptExtension GetScriptExtension(int sectionId);

        /// <summary>
        /// Inserts new section.
        /// </summary>
        /// <param name="section">New section object</param>
        /// <returns>New section id</returns>
        int Insert(tHdSection section);

        /// <summary>
        /// Updates name after insert (because of Path composed by id).
        /// </summary>
        /// <param name="sectionId">New Section ID</param>
        void UpdateName(int? sectionId);

        /// <summary>
        /// Gets section id by name.
        /// </summary>
        /// <param name="name">Section name</param>
        /// <returns>Section</returns>
        int GetIdByName(string name);

        /// <summary>
        /// Inserts new Form Script Extension.
        /// </summary>
        /// <param name="formScriptExtension">Object to insert</param>
        /// <returns>New FormScriptExtension id</returns>
        int AddFormScriptExtension(FormScriptExtension formScriptExtension);

        /// <summary>
        /// Adds section notification settings.
        /// </summary>
        /// <param name="sectionPerson">Notification settings</param>
        void AddNotificationSettings(tHdSectionPerson sectionPerson);

        /// <summary>
        /// Adds email template.
        /// </summary>
        /// <param name="emailTemplate">Email template object</param>
        void AddEmailTemplate(tEmailTemplate emailTemplate);

        /// <summary>
        /// Adds message tags.
        /// </summary>
        /// <param name="prefix">Prfix</param>
        /// <param name="suffix">Suffix</param>
        void AddMessageTags(string prefix, string suffix);

        /// <summary>
        /// Adds or updates custom column value.
        /// </summary>
        /// <param name="columnValue">Column value object</param>
        void UpdateCustomColumnValue(ColumnValue columnValue);

        /// <summary>
        /// Adds column to new ticket form.
        /// </summary>
        /// <param name="newTicketFormColumn">New column</param>
        void AddNewTicketFormColumn(NewTicketFormColumn newTicketFormColumn);

        /// <summary>
        /// Updates section name and description, setups default SLA agreement.
        /// </summary>
        /// <param name="section">Section object to update</param>
        void Update(tHdSection section);

        /// <summary>
        /// Indicates if section group id is solver group id.
        /// </summary>
        /// <param name="sectionId">Section id</param>
        /// <param name="roleId">Person group id</param>
        /// <returns>Indicetor of person group being a solver group</returns>
        bool IsSolverGroup(int sectionId, int roleId);

        /// <summary>
        /// Adds new form section.
        /// </summary>
        /// <param name="newTicketFormSection">Object to insert</param>
        void AddNewTicketFormSection(NewTicketFormSection newTicketFormSection);

        /// <summary>
        /// Adds new form text block.
        /// </summary>
        /// <param name="newTicketFormTextBlock">Object to insert</param>
        /// <returns>Id of added record from database</returns>
        int AddNewTicketFormTextBlock(NewTicketFormTextBlock newTicketFormTextBlock);

        /// <summary>
        /// Updates text block.
        /// </summary>
        /// <param name="textBlock">Object to update</param>
        void UpdateNewTicketFormTextBlock(NewTicketFormTextBlock textBlock);

        /// <summary>Gets person settings for section form</summary>
        /// <param name="sectionId">Section identifier</param>
        /// <param name="personId">Person identifier</param>
        /// <returns>Person settings for section</returns>
        vHdSectionPerson GetSettingsForPerson(int sectionId, int personId);

        /// <summary>
        /// Gets section by email.
        /// </summary>
        /// <param name="email">Email to find section with</param>
        /// <returns>List of sections using email with given</returns>
        IEnumerable<tHdSection> GetByEmail(string email);

        /// <summary>Gets first found notification setting for section.</summary>
        /// <param name="sectionId">Section identifier</param>
        /// <returns>Notification setting for section</returns>
        vHdSectionPerson GetFirstNotificationSettings(int sectionId);

        /// <summary>Seztion loc view</summary>
        /// <param name="sectionId">Section id</param>
        /// <param name="localeId">Localization</param>
        /// <returns>Section Loc</returns>
        vHdSectionLoc GetByIdLocalized(int sectionId, int localeId);

        /// <summary>Gets sections containig this person as requester or solver</summary>
        /// <param name="requesterId">Person identifier - requester</param>
        /// <param name="solverId">Person identifiero - solver</param>
        /// <param name="sectionId">Section identifier</param>
        /// <param name="excludeExGroups">Determines whether to exclude groups of which solver is not a member</param>
        /// <returns>List of localized sections</returns>
        IEnumerable<int> GetSectionSolverGroupsForSolverAndRequester(int requesterId, int solverId, int sectionId, bool excludeExGroups = false);

        /// <summary>Counts the solvers.</summary>
        Task CountSolversAsync(CancellationToken cancellationToken);

        /// <summary>Counts the requesters.</summary>
        Task CountRequestersAsync(CancellationToken cancellationToken);

        /// <summary>Determines whether is inheritance enable on section</summary>
        /// <param name="sectionId">Section id to check</param>
        /// <returns>Boolean about inheritance</returns>
        bool IsInheritanceEnabled(int sectionId);

        /// <summary>Updates the inheritance properties</summary>
        /// <param name="sectionId">Insert id</param>
        /// <param name="slaRightsSectionId">Source section id</param>
        void UpdateInheritance(int sectionId, int slaRightsSectionId);

        /// <summary>Disables the inheritance.</summary>
        /// <param name="sectionId">The section id</param>
        void DisableInheritance(int sectionId);

        /// <summary>Gets all parent sections for inheritance.</summary>
        /// <param name="sectionId">The section id</param>
        /// <returns>List of available parent sections</returns>
        IEnumerable<SectionInheritanceModel> GetAllParentSectionsForInheritance(int sectionId);

        /// <summary>Gets all child sections with support of inheritance</summary>
        /// <param name="sectionId">The section id</param>
        /// <returns>List of suitable sections</returns>
        IEnumerable<SectionInheritanceModel> GetChildSectionsForInheritance(int sectionId);

        /// <summary>Gets sections without inheritance nor unconfigurable SLA rights.</summary>
        /// <param name="sectionId">The section id</param>
        /// <returns>List of suitable sections</returns>
        IEnumerable<SectionInheritanceModel> GetTargetSectionsForInheritance(int sectionId);

        /// <summary>Gets new ID.</summary>
        int GetNextId();

        /// <summary>Creates new section.</summary>
        void Create(tHdSection model);

        /// <summary>Gets section sharepoint folders.</summary>
        IEnumerable<string> GetSharepointFolders(int personId, int? sectionId = null, bool includeSubordinate = false);

        /// <summary>Gets count of all sections.</summary>
        Task<int> GetCountAsync(string customCondition, CancellationToken cancellationToken);

        /// <summary>Gets count of sections, who have least one solver group assigned to section.</summary>
        Task<int> GetCountWithSolverGroupAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with assigned SLA.</summary>
        Task<int> GetCountOfUsedSlasAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with assigned process.</summary>
        Task<int> GetCountOfUsedProcessesAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with assigned process approval.</summary>
        Task<int> GetCountOfUsedProcessesWithApprovalAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with assets.</summary>
        Task<int> GetCountConnectedToAssetAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with object command promotion.</summary>
        Task<int> GetCountNewObjectCommandPromotionAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with automatic ticket creation</summary>
        Task<int> GetCountOfUsedProcessesWithAutomaticTicketCreationAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with automatic assignment to solver group.</summary>
        Task<int> GetCountOfUsedProcessesWithAutomaticAssignToSolverGroupAsync(CancellationToken cancellationToken);

        /// <summary>Gets count of sections with available sharepoint on workflow.</summary>
        Task<int> GetCountConnectedToSharepointAsync(CancellationToken cancellationToken);

        /// <summary>Gets the count of services connector settings without default values.</summary>
        Task<IEnumerable<ServiceExtAppSettings>> GetServicesConnectorSettingsAsync(CancellationToken cancellationToken);

        /// <summary>Gets the count of services, which have configured email loading.</summary>
        Task<int> GetCountOfServicesWithLoadingMessagesEnabled(CancellationToken cancellationToken);

        /// <summary>Gets the count of services, which have configured email loading with certain type.</summary>
        Task<int> GetCountOfServicesWithLoadingMessagesEnabledWithType(MailServerConnectionType.MailServerConnectionTypeId type, CancellationToken cancellationToken);

        /// <summary>Gets sections ids by person.</summary>
        Task<IEnumerable<int>> GetIdsByPersonAsync(int personId, IEnumerable<int> filterServiceIds, CancellationToken cancellationToken);

        /// <summary>
        /// Gets service embeddings to reindex.
        /// </summary>
        /// <param name="prevModelId">The previous model id</param>
        /// <param name="newModelId">The new model id</param>
        /// <param name="presentFlag">The name of the flag column</param>
        /// <param name="top">The maximum number of returned services embeddings</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>List of service embeddings</returns>
        Task<IEnumerable<ServiceEmbedding>> GetEmbeddingsToReindexAsync(int prevModelId, int newModelId, VectorType presentFlag, int top, CancellationToken cancellationToken = default);

        /// <summary>Gets section by ticket id asynchronous method.</summary>
        Task<tHdSection> GetByTicketIdAsync(int ticketId, CancellationToken cancellationToken);
    }
}
