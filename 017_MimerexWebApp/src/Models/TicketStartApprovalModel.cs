/*
 * Collects and submits a ticket approval request: an optional target state, a schema or a single
 * person with expiry hours, a note for approvers with attachments, or an ad hoc list of approver
 * ids. Constructing with an id prefills the note with the current person's signature, loads the
 * states reachable under approval and applies the current state's auto-start settings. Validate
 * checks the inputs for the active mode, and Execute optionally moves the ticket to the chosen
 * state, builds the HTML text with its attachments and then starts the approval. Both methods
 * branch on IsAdHocApprovalEnabled, which depends on StateId, so StateId should be set before
 * either is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Mimerex.API.Common.Model;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using ValidationException = Mimerex.API.SD.Exceptions.ValidationException;

namespace Mimerex.WebApp.Models
{
	public class TicketStartApprovalModel : TicketActionModel
	{
		public int? StateId { get; set; }
		public bool ApproveBySchema { get; set; }
		[Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.ApproveBySchema))]
		public int SchemaId { get; set; }
		[Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.ApproveByPerson))]
		public int PersonId { get; set; }
		[Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.ApproveExpirationHours))]
		public double ExpirationalHours { get; set; }
		[Display(ResourceType = typeof(Resources.Localization), Name = nameof(Resources.Localization.CommentForApprover))]
		public string ApprovalNotice { get; set; }
		public AttachmentsModel Attachments { get; set; }
		public Guid UniqueUploadId { get; set; }
		public bool ForceApprovalSettings { get; set; }
		public IEnumerable<Database.TicketState> AvailableStates { get; set; }
		/// <summary>
		/// A StateId of null or 0 falls back to the ticket's current state id, so the chosen target
		/// state decides ad hoc mode only when it is positive.
		/// </summary>
		public bool IsAdHocApprovalEnabled => API.SD.TicketState.IsAdHocApproval((StateId > 0 ? StateId : null) ?? Ticket.GetCurrentStateId());
		/// <summary>
		/// Opens its own connection scope and runs under its transaction; it returns the persons
		/// from the ticket's current approval items whose result id equals 1, expanding each item
		/// through ftApprovers.
		/// </summary>
		public IEnumerable<tPerson> CurrentApprovers()
		{
			using (ScopeInfo si = ConnectionScope.Get())
					return si.Connection.Query<tPerson>(@"select iPersonId, sPerson from tHdTicket t 
join tHdTicketApproval a on t.ApprovalId = a.iHdTicketApprovalId
join tHdTicketApprovalItem ai on a.iHdTicketApprovalId = ai.liHdTicketApprovalItemHdTicketApprovalId
cross apply ftApprovers(ai.iHdTicketApprovalItemId)
where iHdTicketId = @ticketId and ai.liHdTicketApprovalItemHdTicketApprovalItemResultId = 1", new { ticketId = Ticket.iHdTicketId }, si.Transaction);			
		}
		//ADHOC
		public string ApproverIds { get; set; }
		public string ServiceLanguageAbbr { get; set; }
		//ADHOC

		public TicketStartApprovalModel() : base()
		{
			// A StateId of 0 is treated by Execute as no state change.
			StateId = (Ticket != null) ? (int?)Ticket.TicketStateId : 0;
			Attachments = new AttachmentsModel();
		}
		public TicketStartApprovalModel(int id) : base(id) 
		{
			ApproveBySchema = true;
			StateId = (Ticket != null) ? (int?)Ticket.TicketStateId : 0;
			Attachments = new AttachmentsModel();
			// Offers only the states reachable in HaveApprove mode.
			AvailableStates = tHdTicket.GetAvailableStates(Ticket.iHdTicketId, TicketStateModel.ChangeStateMode.HaveApprove);

			string mailSignature = PersonPrincipal.CurrentPerson.DefaultEmailSignatureHtml(id, 0);
			// With no signature the note starts empty; otherwise it starts with a line break
			// followed by the signature.
			this.ApprovalNotice = String.IsNullOrEmpty(mailSignature) ? "" : "<br />" + mailSignature;
			// The upload id is created before in-text images are inlined, because Execute resolves
			// those images and uploads through this same id.
			this.UniqueUploadId = Guid.NewGuid();
			this.ApprovalNotice = AttachmentHelper.InsertIntextImageTemporaryToHtml(this.ApprovalNotice, this.UniqueUploadId);

			// This runs after ApproveBySchema is set to true, so auto-start settings from the
			// state can switch the mode to person.
			LoadAutoStartApprovalSettings();

			//ADHOC
			if (ActivationHelper.IsAutomaticContentTranslationActivated && API.Common.DbProperty.AutomaticContentTranslation_Enabled)
				this.ServiceLanguageAbbr = new System.Globalization.CultureInfo(Ticket.Section.DefaultLanguageId ?? tLocale.GetDefaultDbLocaleId()).TwoLetterISOLanguageName;
			//ADHOC
		}

		public void LoadAutoStartApprovalSettings()
		{
			dynamic approvalSettings = tHdTicket.GetCurrentStateApprovalSettings(this.TicketId);
			// Settings are forced only when the current state is an approval state with auto
			// start; otherwise the defaults stay.
			if (approvalSettings != null && (bool)approvalSettings.IsApprovalState && (bool)approvalSettings.ApprovalAutoStart)
			{
				this.ForceApprovalSettings = true;
				this.SchemaId = approvalSettings.ApprovalSchemaId != null ? approvalSettings.ApprovalSchemaId : 0;
				this.PersonId = approvalSettings.ApprovalPersonId != null ? approvalSettings.ApprovalPersonId : 0;
				this.ExpirationalHours = approvalSettings.ApprovalExpirationHours != null ? approvalSettings.ApprovalExpirationHours : 0;
				// Example: a null schema id and a person id of 12 give SchemaId 0, PersonId 12 and
				// ApproveBySchema false, which selects person mode.
				this.ApproveBySchema = this.SchemaId != 0;
			}
		}

		public override void Execute()
		{
			// The state changes only for a positive StateId that differs from the ticket's current
			// state.
			if (StateId != null && StateId != Ticket.TicketStateId && StateId > 0)
			{
				API.Common.Model.Database.TicketState state = API.SD.TicketState.GetById(StateId.Value);
				IEnumerable<StateRequiredColumnModel> emptyFields = Ticket.EmptyRequiredFieldsForState(state.id);

                //add required fields for close ticket state
                if (state.CloseAfterSolution)
                {
                    IEnumerable<StateRequiredColumnModel> closeEmptyFields = Ticket.EmptyRequiredFieldsForState(Mimerex.API.SD.TicketState.GetByBehaviorId(API.Common.Model.Database.TicketStateBehavior.BehaviorId.CLOSE, Ticket.liHdTicketHdSectionId).id);
                    // A null result for the target state is replaced by an empty set, and the
                    // comparer removes fields that the close state also requires.
                    emptyFields = (emptyFields ?? Enumerable.Empty<StateRequiredColumnModel>()).Union(closeEmptyFields, new StateRequiredColumnEqualityComparer());
                }

                // This check throws before ChangeState, so the ticket is not moved while required
                // fields are empty.
                if (emptyFields != null && emptyFields.Any())
					throw new RequiredFieldsException(emptyFields);

				Ticket.ChangeState(PersonPrincipal.CurrentPersonId, state.id, null);
			}

			this.ApprovalNotice = tAct.ProcessHtmlAndImages(this.ApprovalNotice, this.UniqueUploadId);
			this.Attachments?.Validate();

			IEnumerable<API.Common.Model.IAttachment> apiAttachments = null;
			ITemporaryDocumentsStore temporaryDocumentsStore = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
			// Files uploaded with the note and files from the attachments model are merged, and
			// Union drops any duplicates.
			apiAttachments = temporaryDocumentsStore.ToApiAttachments(this.UniqueUploadId).Union(temporaryDocumentsStore.ToApiAttachments(this.Attachments.UniqueUploadId));

			HtmlTextModel currentText = new HtmlTextModel(this.ApprovalNotice, apiAttachments);

			//ADHOC
			if (!this.IsAdHocApprovalEnabled)
            {
				//ADHOC

				if (this.ApproveBySchema)
					this.Ticket.ApprovalEnter(this.SchemaId, currentText, PersonPrincipal.CurrentPersonId);
				else
					this.Ticket.ApprovalEnterByPerson(this.PersonId, this.ExpirationalHours, currentText, PersonPrincipal.CurrentPersonId);

				//ADHOC
			}
			else
			{
				// ApproverIds is a comma-separated list, so "4,7" gives 4 and 7. Parsing is
				// deferred until AddApprovers enumerates the ids, and a non-numeric entry throws
				// at that point.
				IEnumerable<int> approverIds = ApproverIds.Split(',').Select(id => int.Parse(id));
				API.SD.Approval.AddApprovers(Ticket.iHdTicketId, approverIds, PersonPrincipal.CurrentPersonId, currentText);
			}
			//ADHOC
		}

		public void Validate()
		{
			//ADHOC
			if (!this.IsAdHocApprovalEnabled)
			{
				//ADHOC
				if (this.ApproveBySchema && this.SchemaId == 0)
					throw new ValidationException(Localization.ApprovalShemaRequired);
				
				// In person mode PersonId must be at least 1, and ExpirationalHours may be 0 but
				// not negative.
				if (!this.ApproveBySchema)
				{
					if (this.PersonId < 1)
						throw new ValidationException(Localization.ChoosePerson);

					if (this.ExpirationalHours < 0)
						throw new ValidationException(Localization.ExpirationRequired);
				}
				//ADHOC
			}
			else
			{
				// In ad hoc mode only a blank list is rejected, and the error is reported under
				// the "approver" key.
				if (String.IsNullOrWhiteSpace(ApproverIds))
					throw new ValidationException("approver", Localization.SelectAtLeastOnePerson);
			}
		}
	}
}
