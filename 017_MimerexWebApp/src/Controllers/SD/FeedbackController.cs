/*
 * Shows and saves the overall satisfaction rating for a ticket found from the "Id" parameter, and
 * the controller is marked AllowAnonymous. ConfigControls checks the ticket and its section and
 * fills ViewBag for the view. It can also store a rating straight from a "satisfied" or
 * "unsatisfied" FeedbackGeneral parameter. Process stores the posted numeric rating, and Redirect
 * then sends anonymous users to Confirmation. SetGeneralFeedback maps a rating order to a
 * tColumnValue id, logs a ticket change and updates tHdTicket. GetGeneralFeedback reverses that
 * mapping, and GetLastPersonFilled finds who last changed the rating.
 */
using System;
using System.Linq;
using System.Net;
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Custom;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;

namespace Mimerex.WebApp.Controllers.SD
{
	[AllowAnonymous]
	[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDandFeedback)]
	public class FeedbackController : CustomPageController
	{
		private readonly ITicketService ticketService;
		private readonly ICommandsWrapperService commandsWrapperService;

		public FeedbackController (IHttpContextAccessor httpContextAccessor, ITicketService ticketService, ICommandsWrapperService commandsWrapperService) : base (httpContextAccessor) {
			this.ticketService = ticketService;
			this.commandsWrapperService = commandsWrapperService;
		}

		protected override void Process (string bodyText) {
			string key = Request.HttpContext.GetParam ("Id");
			var ticket = FeedbackModel.GetTicket (key);

			// The posted value must parse as an int, which is used as the nOrder of a
			// FeedbackGeneral column value; a missing or non-numeric value raises a validation
			// error on the satisfaction field.
			if (int.TryParse ((string) Request.Form["FeedbackGeneral"], out int fG))
			{
				SetGeneralFeedback (ticket.iHdTicketId, fG);

				((ColumnsControl) Model.FeedbackColumnsControl).UpdateColumns(ticket.iHdTicketId, true);

				RedirectTicketId = ticket.iHdTicketId;
			}
			else
			{
				throw new ValidationException (Localization.FeedbackAreYouSatisfied, Localization.FillInThisField);
			}
		}

		/// <summary>
		/// Signed-in users take the base redirect, while anonymous users are sent to the
		/// Confirmation action, which renders the FeedbackAccepted view.
		/// </summary>
		protected override ActionResult Redirect() {
			if (User.Identity.IsAuthenticated) {
				return base.Redirect();
			}
			else {
				return new RedirectResult("~/Feedback/Confirmation");
			}
		}

		public ActionResult Confirmation () {
			return View ("FeedbackAccepted");
		}

		// The post reads its link's own ticket without the rights check, as ConfigControls shows it (the
		// requester may not be signed in); any other ticket id it carries is checked.
		protected override void LoadPage () {
			// An unknown key yields null here, so any TicketId parameter then differs from it and
			// the rights check is switched on.
			string linkTicketId = FeedbackModel.GetTicket (Request.HttpContext.GetParam ("Id"))?.iHdTicketId.ToString ();
			ColumnsControl editControl = (ColumnsControl)InitControl (typeof(ColumnsControl), "FeedbackColumnsControl");
			// Three name forms of the control's TicketId parameter are tried, and one that differs
			// from the link's ticket is enough to require the check.
			editControl.ShouldCheckRights = new[] { "FeedbackColumnsControl", "[FeedbackColumnsControl]", "ColumnsControl[FeedbackColumnsControl]" }
				.Any (key => Request.HttpContext.GetParam (key + ".TicketId") is string id && id != linkTicketId);
		}

		protected override void ConfigControls () {
			string key = Request.HttpContext.GetParam ("Id");
			FeedbackModel ticket = FeedbackModel.GetTicket (key);

			// A ticket id of 0 is treated the same as a missing ticket and gives 404.
			if (ticket == null || ticket.iHdTicketId == 0) {
				throw new CustomHttpException (HttpStatusCode.NotFound, Localization.FeedbackIdError);
			}

			tHdSection section = tHdTicket.GetSection (ticket.iHdTicketId);

			// A section that has a removal date gives the same 404 as a missing ticket.
			if (section == null || section.dHdSectionRemoved != null) {
				throw new CustomHttpException(HttpStatusCode.NotFound, Localization.FeedbackIdError);
			}

			int? lastPersonId = GetLastPersonFilled(ticket.iHdTicketId);

			// This is true only when some person has already changed the rating and is not the
			// current person. For example, anonymous id 0 against a last person of 5 gives true,
			// while null history gives false.
			bool personIsDifferent = (PersonPrincipal.CurrentPersonId != (lastPersonId ?? 0) && lastPersonId != null);
			ViewBag.DoNotShowFeedback = null;

			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSend, null, null, null);

			// The page still renders, with a message for sections that do not use feedback.
			if (!TicketDetailsModel.ShowFeedback (ticket.liHdTicketHdSectionId))
			{
				ViewBag.DoNotShowFeedback = Localization.SectionDoesNotUseFeedback;
			}

			ColumnsControl editControl = (ColumnsControl)InitControl (typeof(ColumnsControl), "FeedbackColumnsControl");
			editControl.ShouldCheckRights = false;
			editControl.TicketId = ticket.iHdTicketId;
			ViewBag.TicketName = ticket.sHdTicket;
			
			// For example, prefix "T-", ticket 42 and an empty suffix give "T-42".
			ViewBag.TicketTag = section.sHdSectionMessageTagPrefix + ticket.iHdTicketId + section.sHdSectionMessageTagSuffix;
			ViewBag.TicketId = ticket.iHdTicketId;

			ViewBag.PersonIsDifferent = personIsDifferent;
			ViewBag.GuestTicketUrlAvailable = !User.Identity.IsAuthenticated && ticketService.SectionGuestCanSeeTickets(ticket.liHdTicketHdSectionId);
			ViewBag.GuestTicketGuid = key;

			ViewBag.FeedbackGeneral = Request.HttpContext.GetParam ("FeedbackGeneral");

			// A link parameter of "satisfied" stores order 1 and "unsatisfied" stores 4, unless
			// another person set the rating last. In those branches ViewBag keeps the parameter
			// text; otherwise it shows the stored rating.
			if (ViewBag.FeedbackGeneral == "satisfied" && !personIsDifferent) {
				SetGeneralFeedback (ticket.iHdTicketId, 1);
			}
			else if (ViewBag.FeedbackGeneral == "unsatisfied" && !personIsDifferent) {
				SetGeneralFeedback (ticket.iHdTicketId, 4);
			}
			else {
				ViewBag.FeedbackGeneral = GetGeneralFeedback (ticket.iHdTicketId);
			}
		}

		private void SetGeneralFeedback (int ticketId, int value)
		{
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				// With no signed-in person (id 0), the change is recorded under the host id.
				var personId = PersonPrincipal.CurrentPersonId;
				if (personId == 0)
				{
					personId = HostModel.GetHostId();
				}

				int? valOld = scope.Connection.Query<int?> (
					sql: "select FeedbackGeneral from tHdTicket where iHdTicketId = @id",
					param: new { id = ticketId },
					transaction: scope.Transaction
				).FirstOrDefault();

				// The column is found by name; FirstOrDefault gives 0 if no such column exists.
				int feedbackGeneralColId = scope.Connection.Query<int> (
					sql: "select iColumnId from tColumn where sColumn = 'FeedbackGeneral'",
					transaction: scope.Transaction
				).FirstOrDefault();

				// This is 0 when no value of the column has that order.
				int valueId = scope.Connection.Query<int> (
					sql: "select iColumnValueId from tColumnValue where liColumnId = @colId and nOrder = @val",
					param: new { colId = feedbackGeneralColId, val = value },
					transaction: scope.Transaction
				).FirstOrDefault();

				// An unchanged rating returns early, so no change row or update is written. A null
				// old value never equals the new id, so a first rating always proceeds.
				if ((int?) valOld == valueId)
				{
					return;
				}

				// The change is logged with the old and new value ids before the ticket row itself
				// is updated.
				Mimerex.API.SD.Ticket.NewTicketChange (ticketId, personId, "", "", valOld, valueId, feedbackGeneralColId);

				int count = Dapper.SqlMapper.Execute(
					scope.Connection,
					@"
                        update tHdTicket set FeedbackGeneral = @valNew where iHdTicketId = @id",
					new { valNew = valueId, id = ticketId },
					scope.Transaction
				);

				// Zero affected rows means no tHdTicket row has this id.
				if (count == 0)
				{
					throw new Exception("No value updated! Probably nonexistent ticket ID \"" + ticketId + "\".");
				}
			}
		}

		private string GetGeneralFeedback (int ticketId)
		{
			int? value = default(int?);

			using (ScopeInfo scope = ConnectionScope.Get())
			{
				// The join turns the stored value id back into its nOrder; the result is null when
				// no rating is stored.
				value = scope.Connection.Query<int?>(
					@"
select tcv.nOrder 
from tColumnValue tcv
join tHdTicket ti on ti.FeedbackGeneral = tcv.iColumnValueId
where ti.iHdTicketId = @id",
					new { id = ticketId },
					scope.Transaction
				).FirstOrDefault();
			}

			// Only orders 1 and 4 map to text; any other order or null gives "".
			if (value == 1)
			{
				return "satisfied";
			}
			else if (value == 4)
			{
				return "unsatisfied";
			}

			return "";
		}

		private int? GetLastPersonFilled (int ticketId)
		{
			int? lastPersonId;
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				// The newest TicketChange whose old or new int equals the ticket's current
				// FeedbackGeneral value is taken, and the result is null when none matches.
				lastPersonId = scope.Connection.Query<int?>(
					@"
                    SELECT TOP 1 PersonId FROM TicketChange TC
                    JOIN tHdTicket T ON T.iHdTicketId=TC.TicketId
                    WHERE TC.TicketId=@ticketId AND T.FeedbackGeneral IN (TC.ValueOldInt, TC.ValueNewInt)
                    ORDER BY TC.id DESC", 
					new { ticketId },
					scope.Transaction
				).FirstOrDefault();
			}

			return lastPersonId;
		}
	}
}
