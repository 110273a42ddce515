/*
 * Declares access to ticket states: lookups by id, behavior, name or process, plus transition and
 * required-field queries. It also declares inserts for states and for their form columns,
 * sections, text blocks and script extensions, which take or return models from the XmlExport
 * namespace. Localized lookups take a localeId and return the TicketState aliased from the common
 * database model.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Model.XmlExport;

namespace Mimerex.API.SD.Repository.Interfaces
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    public interface ITicketStateRepository
    {
        /// <summary>
        /// ticketId is int?, so callers can pass null when no ticket is involved.
        /// </summary>
        int GetIdWithNullType(TicketStateBehavior.BehaviorId behavior, int? ticketId);
        IEnumerable<TicketState> GetAvailable(tHdTicket ticket);
        string GetNameInLanguage(int ticketStateId, int languageId);
        TicketState GetStateAfterApprovalStep(tHdTicketApprovalItem.ApprovalResult approvalResult, int ticketId);
        TicketState GetById(int stateId, int localeId);
        /// <summary>
        /// Async form of GetById above, with the same stateId and localeId inputs.
        /// </summary>
        Task<TicketState> GetByIdAsync(int stateId, int localeId, CancellationToken cancellationToken);
        TicketState GetByStateId(TicketStateBehavior.BehaviorId behavior, int sectionId, int localeId);
        TicketState GetSystemStateByBehaviorId(TicketStateBehavior.BehaviorId behavior);
        TicketState GetCurrentByTicketId(int ticketId, int localeId);
        /// <summary>
        /// newTicket defaults to true, so callers working with an existing ticket must pass false
        /// explicitly.
        /// </summary>
        IEnumerable<StateRequiredColumnModel> GetRequiredFields(int ticketId, int stateId, int localeId, bool newTicket = true);
        IEnumerable<TicketState> GetNewIfProcessChanged(int oldSectionId, int newSectionId);
        TicketState GetByName(int ticketId, string stateName, int localeId);
        bool IsAdHocApprovalEnabled(int stateId);
        IEnumerable<TicketState> GetAllowedTransitions(int stateId);
        /// <summary>
        /// Returns the state's int id, which the form insert methods below take as stateId.
        /// </summary>
        int Insert(TicketState state);
        void UpdateAllowedTransition(TicketState ticketState);
        void AddRelation(TicketStateRelation relation);
        IEnumerable<TicketState> GetFromProcess(int processId);
        void RemoveSolverGroupFromAll(int roleId);
        IEnumerable<TicketState> GetSlaPausingStates(int ticketId, int localeId);
        IDictionary<string, object> GetCustomColumnsValues(int stateId);
        void UpdateCustomColumnValue(ColumnValue columnValue);
        TicketState GetByNameFromProcess(int ticketTypeId, string stateName);
        IEnumerable<TicketStateFormColumnXmlModel> GetTicketStateFormColumns(int stateId);
        IEnumerable<TicketStateFormSectionXmlModel> GetTicketStateFormSections(int stateId);
        IEnumerable<TicketStateFormTextBlockXmlModel> GetTicketStateFormTextBlocks(int stateId);
        /// <summary>
        /// Unlike the section and text-block inserts, this returns void and takes newColumnId from
        /// the caller instead of handing an id back.
        /// </summary>
        void InsertTicketStateFormColumn(int stateId, TicketStateFormColumnXmlModel col, int newColumnId);
        int InsertTicketStateFormSection(int stateId, TicketStateFormSectionXmlModel sec);
        int InsertTicketStateFormTextBlock(int stateId, TicketStateFormTextBlockXmlModel tb);
        /// <summary>
        /// Takes a textBlockId, the same kind of int id that InsertTicketStateFormTextBlock
        /// returns.
        /// </summary>
        void UpdateTicketStateFormTextBlock(int stateId, int textBlockId, string textHtml);
        FormScriptExtension GetTicketStateFormScriptExtension(int stateId);
        int InsertTicketStateFormScriptExtension(FormScriptExtension extension);

        #region Async Methods

        /// <summary>
        /// All three members of this region require a cancellation token.
        /// </summary>
        Task<bool> IsCommentForApproverEnabledForStateAsync(int stateId, CancellationToken cancellationToken);

        Task<bool> HaveAnyRequiredOrIsFormDefinedColumnsAsync(int stateId, CancellationToken cancellationToken);

        Task<bool> IsCommentForRequesterEnabledForStateAsync(int stateId, CancellationToken cancellationToken);

        #endregion
    }
}
