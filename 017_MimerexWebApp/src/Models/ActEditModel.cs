/*
 * A view model for editing a single act on a helpdesk ticket. The constructor loads the act by id
 * and marks it as read for the current person. It then turns the stored HTML or plain notice into
 * an editable Description and fills in the kind choices, the marks, the section and the requester
 * language. Execute reloads the stored act and copies in only the fields the current person's
 * authorship, the act's editability and their ticket roles allow, recording each changed property
 * on a CustomAutoAction. Inside one transaction it then deletes the removed attachments, applies
 * cost fields for administrators, updates the row and queues the change notifications. Execute
 * reads Act, dateAct, Cost, Description and the flags as they stand on the instance, not as
 * stored.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.Utils;
using Mimerex.API.AI;
using static Mimerex.WebApp.Models.Database.tPerson;
using static Mimerex.WebApp.Models.Database.tHdTicket;
using Mimerex.API.Common;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Models
{
	public class ActEditModel
    {

        
        /// <summary>
        /// Holds the edited values; in Execute it is only the source of new values, compared field
        /// by field against a freshly loaded copy.
        /// </summary>
        public tAct Act { get; set; }

        public WorkTimeCostModel Cost { get; set; }

        /// <summary>
        /// Filled in load from the act's documents minus AttachmentsToDelete; the HTML path of the
        /// constructor replaces it with the list returned by InsertIntextImageToHtml.
        /// </summary>
        public IEnumerable<tDocument> AttachmentList { get; set; }
        public AttachmentsModel Attachments { get; set; }
        public IEnumerable<Microsoft.AspNetCore.Mvc.Rendering.SelectListItem> AvailableActKinds
        {
            get;
            set;
        }
        /// <summary>
        /// Wraps Act.dAct; Execute validates it and writes the date only when it has a value.
        /// </summary>
        public CustomDateTimeModel dateAct { get; set; }

        /// <summary>
        /// Set in load from Act.liActHdTicketId; zero makes IsUserOnlyAnyTicketRequesterRole return
        /// false without a role lookup.
        /// </summary>
        public int TicketId { get; set; }
        public int SectionId { get; set; }
        public string RequesterLanguageAbbr { get; set; }
        public int actId { get; set; }

        public string ActKind { get; set; }
        public Guid UniqueUploadId{ get; set; }

        /// <summary>
        /// Means that user can edit attachment, but description is not editable (can not add or remove)
        /// </summary>
        public bool IsUserOnlyAnyTicketRequesterRole()
        {
            return TicketId > 0 && PersonPrincipal.CurrentPerson.IsOnlyTicketAnyRequesterRole(TicketId);
        }

        #region Html editor
        public Mimerex.WebApp.Infrastructure.UrlHelper Url { get; set; }
        #endregion

        public bool IsHtml { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Comma-separated document ids, e.g. "12,15"; load parses each with Int32.Parse, so a
        /// non-numeric entry throws FormatException.
        /// </summary>
        public string AttachmentsToDelete { get; set; }

        public bool Important { get; set; }

        public bool RequestSolution { get; set; }
        public bool OpenedFromDiary { get; set; }

        /// <summary>
        /// load must run first, because every later step reads Act, AttachmentList or TicketId.
        /// </summary>
        public ActEditModel(int id, bool openedFrom = false)
        {
            this.actId = id;

            load();

			OpenedFromDiary = openedFrom;

			tHdTicket.MarkAsReadSingleEvent(actId, null, PersonPrincipal.CurrentPersonId);

            // Each opened editor gets a fresh id, so in-text images uploaded in this session are
            // keyed apart from other sessions in the temporary store.
            UniqueUploadId = Guid.NewGuid();
            IsHtml = true;

            if (Act.ActHtml != null)
            {
                // Newline sequences are dropped before image insertion and body extraction, so the
                // HTML reaches the editor on one line.
                Description = Act.ActHtml.Replace(Environment.NewLine, "");
                IEnumerable<tDocument> attcs;
                // In-text images are put back into the HTML, and the returned list replaces
                // AttachmentList, so those documents are not shown twice.
                Description = AttachmentHelper.InsertIntextImageToHtml(Description, AttachmentList, out attcs);
                AttachmentList = attcs;
                
                PrepareBody();
            }
            else
            {
                // Plain-text acts fall back to mActNotice, with null becoming an empty string.
                Description = Act.mActNotice ?? string.Empty;
                IsHtml = false;
                // Outside email and starting acts, "a\r\nb" becomes "a<br>b": carriage returns
                // turn into breaks and line feeds are removed.
                if (!Act.IsEmail() && !Act.IsStartingAct())
                {
                    //should fix it for desktop application where mActNotice does not contain linebreaks
                    Description = Description.Replace("\r", "<br>");
                    Description = Description.Replace("\n", "");
                }
            }

            // Each available kind becomes a select item, and the act's current kind is marked as
            // selected.
            AvailableActKinds = tActKind
                .GetAllAvailableActKindsForAct(activateGroupById: true, actId: actId)
                .Select(s => new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem()
                {
                    Value = s.iActKindId.ToString(),
                    Text = s.sActKind,
                    Selected = s.iActKindId == Act.liActKindId
                });
            // First throws InvalidOperationException when the current kind is missing from the
            // list; a null kind id gives "" and matches nothing.
            this.ActKind = this.AvailableActKinds.First(x => x.Value == this.Act.liActKindId.ToString()).Text;

            // Mark id 1 sets Important and 2 sets RequestSolution; the int? cast makes a null mark
            // leave both false.
            Important = (int?)Act.ActMarkId == 1;
            RequestSolution = (int?)Act.ActMarkId == 2;

            var ticket = tHdTicket.Get(TicketId);
            // A missing ticket leaves SectionId at 0.
            SectionId = ticket != null ? ticket.liHdTicketHdSectionId : 0;
            if (ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled)
            {
                // Two-letter language of the requester's locale, e.g. "cs-CZ" gives "cs".
                RequesterLanguageAbbr = new CultureInfo(ticket.RequesterPerson.LocaleId()).TwoLetterISOLanguageName;
            }
        }

        public ActEditModel() { }

        /// <summary>
        /// Cuts the HTML down to the inner content of its body. For "&lt;html&gt;&lt;body
        /// class=x&gt;Hi&lt;/body&gt;&lt;/html&gt;", startPos lands after the '&gt;' of the body
        /// tag and the result is "Hi". Without "&lt;body", IndexOf returns -1 and the second
        /// IndexOf throws, so startPos becomes 0. Without "&lt;/body&gt;", Substring gets a
        /// negative length and throws; that is swallowed and Description stays whole.
        /// </summary>
        protected void PrepareBody()
		{
			int startPos = 0;
			
			string lowbody = "";
			try
			{
				lowbody = Description.ToLower();
				startPos = lowbody.IndexOf("<body");
				startPos = lowbody.IndexOf(">", startPos);
				startPos++;
			}
			catch
			{
				startPos = 0;
			}
			try
			{
				var endpos = lowbody.IndexOf("</body>", startPos);
				Description = Description.Substring(startPos, endpos - startPos).RemoveStyleElements();
			}
			catch { };
			// Only leading and trailing CR and LF characters are trimmed; spaces stay.
			Description = Description.Trim(new char[] { '\r', '\n' });
			// A wrapper div using the configured style is removed, and the last six characters are
			// cut as its closing tag.
			var style = "<div style=\"" + DbProperty.ServiceDesk_HtmlStyle + "\">";

            if (Description.Contains(style))
            {
                Description = Description.Replace(style, "");
                Description = Description.Substring(0, Description.Length - "</div>".Length);
            }
		}

        /// <summary>
        /// Reads the act row inside a connection scope, then derives the date, attachments, cost
        /// and ticket id from it.
        /// </summary>
        public void load()
        {
            using (var scope = ConnectionScope.Get())
                Act = scope.Connection.Get<tAct>(actId, scope.Transaction);

            dateAct = new CustomDateTimeModel(Act.dAct, true, false);

            // An AttachmentsModel already set is kept; a new one is created only when none exists.
            if (Attachments == null) Attachments = new AttachmentsModel();
            AttachmentList = Act.Attachments(stream: false);

            //delete attachments
            if (!String.IsNullOrEmpty(AttachmentsToDelete))
            {
                var toDel = AttachmentList.ToList();
                var del = AttachmentsToDelete.Split(',');
                // For each listed id, only the first document with that id is removed, so a
                // duplicate id removes nothing more.
                foreach (var item in del)
                {
                    foreach (var tmp in toDel)
                    {
                        if (tmp.iDocumentId == Int32.Parse(item))
                        {
                            toDel.Remove(tmp);
                            break;
                        }
                    }
                }
                AttachmentList = toDel;
            }

            Cost = new WorkTimeCostModel(Act);

            TicketId = Act.liActHdTicketId;
        }

        /// <summary>
        /// Persists the edit; any exception rolls back the transaction and is rethrown.
        /// </summary>
        public void Execute()
        {
            using (var scope = ConnectionScope.Get())
            {
                try
                {
                    // Reloaded so that every comparison below runs against stored values; each
                    // difference is recorded by name on caa for the later notification.
                    var actToUpdate = scope.Connection.Get<tAct>(actId, scope.Transaction);
                    CustomAutoAction caa = new CustomAutoAction(actId: actId, calledByPersonId: PersonPrincipal.CurrentPersonId);
                    List<int> attachmentsToDeleteIds = null;

                    bool isEditingAllowed = actToUpdate.IsEditable();
                    bool actIsMyAuthorship = actToUpdate.IsAuthor(PersonPrincipal.CurrentPersonId);
                    bool isSectionManager = PersonPrincipal.CurrentPerson.HaveTicketRole(actToUpdate.liActHdTicketId, null, TicketRoles.SectionManager);
					bool isAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRole(RoleBehavior.BehaviorId.Administrator);
					bool isSystemTicketRequesterRole = PersonPrincipal.CurrentPerson.HaveTicketRole(actToUpdate.liActHdTicketId, null, TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager | TicketRoles.TicketSolver | TicketRoles.TicketApprovalAuthority | TicketRoles.SectionExceptionalSolver | TicketRoles.TicketSolverGroupMember);
					// Evaluated only when the person lacks the system roles, so the two flags are
					// never both true.
					bool followerOrReaderSectionRole = isSystemTicketRequesterRole ? false : PersonPrincipal.CurrentPerson.HaveTicketRole(actToUpdate.liActHdTicketId, null, TicketRoles.SectionReader | TicketRoles.TicketFollower);


                    // The main fields change only when the person is the author, the act is
                    // editable and they hold either role group.
                    if (actIsMyAuthorship && isEditingAllowed && (isSystemTicketRequesterRole || followerOrReaderSectionRole))
                    {
                        if (!dateAct.Validate())
                        {
                            throw new ValidationException("dateAct", Resources.Localization.InvalidFormat);
                        }

                        if (dateAct.HasValue)
                        {
                            if (actToUpdate.dAct != dateAct.Value)
                                caa.AddProperty("tAct.dAct");

                            actToUpdate.dAct = dateAct.Value;
                        }

                        // The kind must appear exactly once among the available kinds; a null kind
                        // or an unavailable one raises a ValidationException.
                        if (Act.liActKindId != null && tActKind.GetAllAvailableActKindsForAct(activateGroupById: true, actId: actId).Where(m => m.iActKindId == Act.liActKindId.Value).Count() == 1)
                        {
                            if (actToUpdate.liActKindId != Act.liActKindId)
                                caa.AddProperty("tAct.liActKindId");

                            actToUpdate.liActKindId = Act.liActKindId;
                        }
                        else
                        {
                            throw new ValidationException(Resources.Localization.Kind, Resources.Localization.InvalidValue);
                        }

                        if (actToUpdate.sAct != Act.sAct)
                            caa.AddProperty("tAct.sAct");

                        actToUpdate.sAct = Act.sAct;

                        if (Description != null)
                        {
                            // Images waiting in the temporary store under UniqueUploadId are saved
                            // against this act before the text is stored.
                            Description = tAct.SaveImagesFromStore(Description, UniqueUploadId, "liDocumentActId", actToUpdate.iActId, tAct.HtmlObjectType.Act, actToUpdate);
                            if (IsHtml)
                            {
                                Description = tAct.AddHtmlTags(Description);
                            }

                            // HTML edits store a derived plain text in mActNotice and the HTML in
                            // ActHtml; plain edits store the text alone and clear ActHtml.
                            string textBody = IsHtml ? tAct.GetPlaintextWithImages(Description, UniqueUploadId, actToUpdate) : Description;


                            if (actToUpdate.mActNotice != textBody)
                                caa.AddProperty("tAct.mActNotice");

                            actToUpdate.mActNotice = textBody;
                            actToUpdate.ActHtml = IsHtml ? Description : null;
                        }
                        else
                        {
                            // A null Description clears both the notice and the HTML.
                            if (actToUpdate.mActNotice != null)
                                caa.AddProperty("tAct.mActNotice");

                            actToUpdate.mActNotice = null;
                            actToUpdate.ActHtml = null;
                        }

                        if (Attachments != null)
                        {
                            Attachments.Validate();
                            var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
                            var files = store.GetFiles(Attachments.UniqueUploadId);
                            // One property entry is enough: the loop stops at the first uploaded
                            // file with iDocumentId 0.
                            foreach (var key in files.Keys)
                            {
                                if (files[key].iDocumentId == 0)
                                {
                                    caa.AddProperty("tDocument.liDocumentActId");
                                    break;
                                }
                            }
                            actToUpdate.TempStoreUniqueId = Attachments.UniqueUploadId;
                        }

                        if (!String.IsNullOrEmpty(AttachmentsToDelete))
                        {
                            caa.AddProperty("tDocument.liDocumentActId");
                            // The ids are only parsed here; the deletion waits until the
                            // transaction has begun.
                            attachmentsToDeleteIds = AttachmentsToDelete.ToIntList(',');
                        }

                        // A recipient is kept only for non-email kinds with a person chosen;
                        // otherwise the recipient id, name and email are all cleared.
                        if (Act.liActToPersonId != null && Act.liActKindId != (int)tActKind.ActKind.Email)
                        {
                            var newPersonTo = tPerson.Get((int)Act.liActToPersonId);
                            if (actToUpdate.liActToPersonId != Act.liActToPersonId)
                                caa.AddProperty("tAct.sActTo");

                            actToUpdate.liActToPersonId = Act.liActToPersonId;
                            actToUpdate.sActTo = newPersonTo.sPerson;
                            actToUpdate.sActToEmail = newPersonTo.sPersonEmail;
                        }
                        else
                        {
                            if (actToUpdate.liActToPersonId != null)
                                caa.AddProperty("tAct.sActTo");

                            actToUpdate.liActToPersonId = null;
                            actToUpdate.sActTo = null;
                            actToUpdate.sActToEmail = null;
                        }

                        // The sender changes only to a different non-null person; a null sender
                        // leaves the stored one.
                        if (actToUpdate.liActFromPersonId != Act.liActFromPersonId)
                        {
                            if (Act.liActFromPersonId != null)
                            {
                                UpdateActFrom(actToUpdate, Act);
                            }
                        }
                    }

                    //informace o cteni je upravena jen u udalosti
                    if ((isEditingAllowed || Act.IsEmail()) && !followerOrReaderSectionRole && isSystemTicketRequesterRole)
                    {
                        if (actToUpdate.WaitForUser != Act.WaitForUser)
                            caa.AddProperty("tAct.bWaitingForUser");

                        actToUpdate.WaitForUser = Act.WaitForUser;

                        if (actToUpdate.UserRead != Act.UserRead)
                            caa.AddProperty("tAct.UserRead");

                        actToUpdate.UserRead = Act.UserRead;
                    }

                    if (isSystemTicketRequesterRole)
                    {
                        var prevVal = actToUpdate.ActMarkId;
                        // Important takes precedence over RequestSolution; with neither set, the
                        // mark is reset to 0.
                        if (Important) actToUpdate.ActMarkId = (byte)tAct.EvaluationEnum.Important;
                        else if (RequestSolution) actToUpdate.ActMarkId = (byte)tAct.EvaluationEnum.OfferSolution;
                        else actToUpdate.ActMarkId = 0;

                        if ((int?)prevVal != (int?)actToUpdate.ActMarkId)
                            caa.AddProperty("tAct.ActMarkId");
                    }

                    // Everything above only changed the in-memory object; from here on the
                    // deletion and the update run in one transaction.
                    scope.BeginTransaction();

                    if (attachmentsToDeleteIds != null)
                        DeleteAttachments(attachmentsToDeleteIds);

					// Only administrators reach cost edits. Author or section manager status
					// allows all cost fields, while editability alone allows just the no-charge
					// flag.
					if (isAdmin)
					{
						if (actIsMyAuthorship || isSectionManager)
						{
							if (Cost != null)
							{
								if (!Cost.Validate())
								{
									throw new ValidationException(String.Empty, Resources.Localization.InvalidCostFormat);
								}
								// Durations are stored as fractional hours, e.g. a TimeSpan of
								// 1:30 gives 1.5.
								double? travelHoursD = (Cost.TravelTime != null ? ((TimeSpan)Cost.TravelTime).TotalHours : (double?)null);
								double? workHoursD = (Cost.WorkTime != null ? ((TimeSpan)Cost.WorkTime).TotalHours : (double?)null);

								if (actToUpdate.nActTravelHours != travelHoursD)
									caa.AddProperty("tAct.nActTravelHours");

								if (actToUpdate.nActWorkHours != workHoursD)
									caa.AddProperty("tAct.nActWorkHours");

								if (actToUpdate.nActTravelKm != Cost.TravelDistance)
									caa.AddProperty("tAct.nActTravelKm");

								if (actToUpdate.bNoCharge != Cost.DontCharge)
									caa.AddProperty("tAct.bNoCharge");

								Cost.UpdateAct(actToUpdate);
							}
						}
						else if (isEditingAllowed)
						{
							if (actToUpdate.bNoCharge != Cost.DontCharge)
								caa.AddProperty("tAct.bNoCharge");

							actToUpdate.bNoCharge = Cost.DontCharge;
						}
					}

					actToUpdate.Update();
                    // The custom app calls and the assistant hook are registered on the scope as a
                    // notification rather than run here.
                    scope.AddNotification(new(()=>
                    {
                        caa.CallCustomApps(CustomAutoAction.Service.OnActChange);
						Assistant.OnActChanged(actToUpdate.iActId);
					}));
                    scope.CommitTransaction();
                }
                catch (Exception)
                {
                    scope.RollbackTransaction();
                    throw;
                }
            }
        }

		/// <summary>
		/// Copies a full snapshot of the chosen person's contact fields onto the act, so the act
		/// keeps these values as they were at this edit.
		/// </summary>
		private void UpdateActFrom(tAct actToUpdate, tAct updatedAct)
		{
			var person = updatedAct.ActFromPerson;
			actToUpdate.liActFromPersonId = person.iPersonId;
			actToUpdate.sActFrom = person.sPerson;
			actToUpdate.sActFromEmail = person.sPersonEmail;
			actToUpdate.sActFromPhone = person.sPersonPhone;
			actToUpdate.mActFromContact = person.mPersonContact;
			actToUpdate.sActFromMobile = person.sPersonMobile;
			actToUpdate.sActFromOffice = person.sPersonOffice;
			actToUpdate.sActFromDepartment = person.sPersonDepartment;
			actToUpdate.sActFromWorkPosition = person.sPersonWorkPosition;
			actToUpdate.sActFromCompany = person.sPersonCompany;
		}

		private void DeleteAttachments(List<int> attchs)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Dapper expands the id list for IN, and the act id condition limits deletion to
                // this act's documents; the scope's transaction is passed along.
                scope.Connection.Execute(@"DELETE FROM tDocument WHERE liDocumentActId = @actId AND iDocumentId IN @attchs", new { actId = this.actId, attchs = attchs }, transaction: scope.Transaction);
            }
        }

    }
}
