/*
 * Serves the person detail page and the pieces around it: portrait images, presence partials, the
 * page shell, its command bar, header and tab content, a ticket's related account, and the
 * non-reported hours for one day. The shell returns a full view, an AJAX partial or a modal. The
 * header, commands and content come from separate GET actions, and each one reloads the person
 * model by person id, ticket id and activity id. Header and content answer 404 for unknown persons
 * and 403 for requester-only users of another account. Both unchecked-item helpers map the current
 * user to a node id and pass the request's abort token to the asset confirmation service.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Users;
using Newtonsoft.Json;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Common.Service;
using System.Net;
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD;

namespace Mimerex.WebApp.Controllers.Common
{
	public partial class PersonController : Infrastructure.Controller
	{
		/// <summary>
		/// The attribute asks for client caching for 14400 seconds, varying on every query key.
		/// Once the id branch runs, the header is replaced below with a shorter private max-age.
		/// </summary>
		[ResponseCache(Location = ResponseCacheLocation.Client, Duration = 14400, VaryByQueryKeys = new string[] { "*" })]
		public ActionResult Portrait(int? id, int? size)
		{
			if (!id.HasValue)
			{
				// Without an id, size 256 gets the large silhouette; any other size, including
				// none, gets the standard one.
				return size == 256 ? File("~/img/user-silhouette_256.png", "image/png") : File("~/img/user-silhouette.png", "image/png");
			}

			using (ScopeInfo scope = Infrastructure.Data.ConnectionScope.Get())
			{
				tPerson person = scope.Connection.Get<tPerson>(id.Value, scope.Transaction);

				// Removing the header before appending it avoids two Cache-Control values. From
				// here the response is private for 7200 seconds, and this includes the silhouette
				// fallback.
				Response.Headers.Remove("Cache-Control");
				Response.Headers.Append("Cache-Control", "private, max-age=7200");
                // The portrait is fetched only when the person row exists, so a missing person and
                // a missing portrait both fall through to the silhouette below.
                var portrait = person != null ? this.personService.GetPortrait(person.iPersonId) : null;

				if (person == null || portrait == null)
				{
					return size == 256 ? File("~/img/user-silhouette_256.png", "image/png") : File("~/img/user-silhouette.png", "image/png");
				}
				else
				{
					// The MIME type is derived from the portrait bytes, with image/jpeg used when
					// no type is recognised.
					var contentType = AttachmentHelper.GetImageMimeType(portrait, "image/jpeg");
                    return new FileContentResult(portrait, contentType);
				}
			}
		}

		[ResponseCache(Location = ResponseCacheLocation.Any, Duration = 14400, VaryByQueryKeys = new string[] { "azureObjectId" })]
		public ActionResult GetPresence(string azureObjectId)
		{
			// A new presence service is built on each call; the rendered partial can be cached for
			// 14400 seconds per azureObjectId at any cache location.
			IUserPresenceService _userPresenceService = new UserPresenceService();
			UserPresence userPresence = _userPresenceService.GetUserPresence(azureObjectId);
            return PartialView("~/Views/Shared/_Presence.cshtml", userPresence);
		}

        public ActionResult Detail(int? id, string tab, int? ticketId = null, int? actId = null, bool modal = false)
        {
            ViewBag.HelpUrl = Help.GetUrl("ui/search/persons/person");

            // An empty or null tab falls back to the general tab.
            if (string.IsNullOrEmpty(tab))
                tab = "general";

            var model = new Models.PersonDetailModel(id, tab, ticketId, actId);
            // Modal takes precedence over AJAX, so a modal request sent by AJAX still gets the
            // modal partial.
            if (modal)
            {
                return PartialView("~/Views/Shared/Detail/_DetailModal.cshtml", model);
            }
            else if (IsAjaxRequest)
            {
                return PartialView("~/Views/Shared/Detail/_Detail.cshtml", model);
            }
            else
            {
                return View("~/Views/Shared/Detail/Index.cshtml", model);
            }
		}

        [HttpGet]
        public async Task<ActionResult> GetDetailCommands(int id, string tab, int? ticketId = null, int? actId = null)
        {
            // Starts as an empty wrapper, so every tab other than the asset tab renders no
            // commands.
            var commandsWrapper = new CommandsWrapper();
            var personModel = Models.PersonDetailsModel.Get(id, ticketId, actId);
            var headerModel = new Models.PersonHeaderDetailModel();

            bool HasUnconfirmedAssets = await HasUserUncheckedAssetsAsync();
            bool HasUnconfirmedQuestions = await HasUserUncheckedDocumentsAsync();
            // LoadHeader settles the active tab, and its choice replaces the requested tab, so the
            // asset check below tests the tab that is actually shown.
            headerModel.LoadHeader(personModel, tab, HasUnconfirmedAssets, HasUnconfirmedQuestions, IsAjaxRequest);
            tab = headerModel.ActiveTab;

            // Asset index commands appear only on the asset tab and only when the current person
            // id is positive.
            if (tab == "asset" && PersonPrincipal.CurrentPersonId > 0)
            {
                commandsWrapper = this.commandsWrapperService.SetCommands(CommandsForPage.MyAssetIndex, null, null, null);
            }

            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", commandsWrapper);
        }

        [HttpGet]
        public async Task<ActionResult> GetDetailHeader(int id, string tab, int? ticketId = null, int? actId = null)
        {
            var model = Models.PersonDetailsModel.Get(id, ticketId, actId);
            if (model.PersonDetail == null)
                throw new CustomHttpException(HttpStatusCode.NotFound);
            // A user whose account differs from the viewed person's account gets 403 when
            // IsOnlyRequester is true for them.
            if (PersonPrincipal.CurrentPerson.liAccountId != model.PersonDetail.liAccountId && PersonPrincipal.CurrentPerson.IsOnlyRequester())
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDenied);

            if (string.IsNullOrEmpty(tab))
                tab = "general";

            var detailModel = new Models.PersonHeaderDetailModel();

            bool HasUnconfirmedAssets = await HasUserUncheckedAssetsAsync();
            bool HasUnconfirmedQuestions = await HasUserUncheckedDocumentsAsync();
            detailModel.LoadHeader(model, tab, HasUnconfirmedAssets, HasUnconfirmedQuestions, IsAjaxRequest);

            return PartialView("~/Views/Shared/Detail/_DetailHeader.cshtml", detailModel);
        }

        [HttpGet]
        public async Task<ActionResult> GetDetailContentAsync(int id, string tab, int? ticketId = null, int? actId = null, bool modal = false)
        {
            var model = Models.PersonDetailsModel.Get(id, ticketId, actId);
            if (model.PersonDetail == null)
                throw new CustomHttpException(HttpStatusCode.NotFound);
            if (PersonPrincipal.CurrentPerson.liAccountId != model.PersonDetail.liAccountId && PersonPrincipal.CurrentPerson.IsOnlyRequester())
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDenied);

            if (string.IsNullOrEmpty(tab))
                tab = "general";

            var detailModel = new Models.PersonDetailContentModel();
            detailModel.HasUnconfirmedAssets = await HasUserUncheckedAssetsAsync();
            detailModel.HasUnconfirmedDocuments = await HasUserUncheckedDocumentsAsync();
            detailModel.LoadDetail(model, tab, modal);

            // The tab detail chosen by LoadDetail carries its own view path, so the partial
            // rendered depends on the tab.
            return PartialView(detailModel.TabDetail.Path, detailModel.TabDetail);
        }

        private async Task<bool> HasUserUncheckedAssetsAsync()
        {
            // The current person id is mapped to a node id, which the confirmation service takes
            // as its source id.
            int sourceId = Person.GetUserNodeId(PersonPrincipal.CurrentPersonId);
            // The request's abort token lets the check stop early if the client disconnects.
            return await assetConfirmationService.HasUserUnconfirmedAssetsAsync(sourceId, HttpContext.RequestAborted);
        }

        private async Task<bool> HasUserUncheckedDocumentsAsync()
        {
            int sourceId = Person.GetUserNodeId(PersonPrincipal.CurrentPersonId);
            return await assetConfirmationService.HasAnyUnsignedDocumentsAsync(sourceId, HttpContext.RequestAborted);
        }

        public ActionResult ChangeMyAssetDisplayMode(Models.MyAssetDisplayModel.Type id)
		{
            // Stores the chosen display mode as its integer value in the current person's profile
            // under the fixed key.
            Mimerex.API.Common.Model.Database.ProfileValue.InsertOrUpdate(
                PersonPrincipal.CurrentPersonId, 
                "Software\\RALLAREX\\MIMEREX Asset Management\\WebApp\\ObjectsViewFormat",
                null,
                (int) id,
                false);

            // The caller gets 1 as a plain acknowledgment.
            return Json(1);
        }

        public ActionResult TicketRelatedAccountDetail(int id)
		{
            var account = default(tAccount);
			using (var scope = Infrastructure.Data.ConnectionScope.Get())
			{
                // Resolves the ticket's account in three steps. First it uses the ticket's
                // RelatedAccountId when the section's ticket type has that column, with the top
                // row taken by account name descending. Otherwise, for a ticket with no user, a
                // guest user or a shared user, it uses the account named like the ticket's
                // free-text company. Otherwise it uses the ticket user's own account. Nulls
                // collapse to 0, and a missing ticket also yields 0 through FirstOrDefault.
                var accountId = scope.Connection
                    .Query<int>(@" 
SELECT		ISNULL(ISNULL((SELECT TOP 1 ISNULL(A.iAccountId,0)
	FROM tHdSection S 
		INNER JOIN TicketTypeColumn TTC ON S.TicketTypeId = TTC.TicketTypeId 
		INNER JOIN tColumn C ON C.iColumnId = TTC.ColumnId AND C.sColumn = 'RelatedAccountId' 
		LEFT JOIN tAccount A ON A.iAccountId = H.RelatedAccountId 
	WHERE  H.liHdTicketHdSectionId = S.iHdSectionId 
	ORDER BY A.sAccount DESC	 
	)
    , CASE WHEN ((H.liHdTicketUserPersonId  IS NULL) OR 
			EXISTS (SELECT * FROM tPerson P WHERE P.bPersonGuest = 1 AND P.iPersonId = H.liHdTicketUserPersonId) OR
			EXISTS (SELECT * FROM tPerson P WHERE P.bPersonShared = 1 AND P.iPersonId = H.liHdTicketUserPersonId) )
		THEN  (SELECT TOP 1 ISNULL(uA.iAccountId,0) FROM tAccount uA WHERE uA.sAccount = H.sHdTicketUserCompany) 
    ELSE (SELECT TOP 1 ISNULL(A.iAccountId,0) FROM dbo.tPerson P LEFT JOIN tAccount A ON P.liAccountId = A.iAccountId WHERE P.iPersonId = H.liHdTicketUserPersonId) 
    END
    ),0)	
    FROM dbo.tHdTicket H 
    WHERE H.iHdTicketId = @iHdTicketId 
    ", new { iHdTicketId = id }, scope.Transaction)
                    .FirstOrDefault();

                // Users holding any role in any section pass for every account; everyone else
                // passes only for their own account.
                if (!PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole()
                    && (PersonPrincipal.CurrentPerson.liAccountId != accountId))
                {
					throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDenied));
                }

                account = tAccount.Get(accountId);
            }

            // The MIMEREX Service desk allows for a company names to be filled directly on
            // the web site, in that case the tAccount record does not exist.
            if (account == null)
            {
                // Reached when no account row matched, for example when the ticket carries only a
                // typed company name.
                var ticket = tHdTicket.Get(id);

                if (ticket == null || string.IsNullOrEmpty(ticket.sHdTicketUserCompany))
                {
					throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Resources.Localization.AccessDenied));
                }

                // Builds an unsaved account that holds only the company name, so the JSON and the
                // views have a name to show.
                account = new tAccount();
                account.sAccount = ticket.sHdTicketUserCompany;
            }

            // A request that accepts application/json gets the account as JSON, ahead of the AJAX
            // and full-view branches.
            if (httpContextAccessor.HttpContext.Request.GetTypedHeaders().Accept.Any(v => v.MediaType.Value == "application/json"))
                return Json(account);

            if (IsAjaxRequest)
                return PartialView("_OrganizationDetailModal", account);

            return View(account);
        }

        [HttpPost]
        public ActionResult NonReportedTime(int id, DateTime? date, int? utcOffset, int? ignoreAct)
        {
            var person = Models.Database.tPerson.Get(id);
            if (person == null)
                throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);

			DateTime dateFrom;
			DateTime dateTo;
			DateTime dateToday = DateTime.Today;
			// Without a date, the window starts at local midnight today converted to UTC.
			dateFrom = dateToday.ToUniversalTime();

			if (date != null)
			{
				string sTimeZoneInfo = Mimerex.API.Common.DbProperty.DefaultTimeZone;
				if (utcOffset != null)
				{
					dateToday = (DateTime)date;
					// With utcOffset, the window starts at the given date's midnight shifted by
					// that many minutes. For example, an offset of -60 on 10 March starts the
					// window at 9 March 23:00.
					dateFrom = dateToday.Date.AddMinutes((double)utcOffset);
				} else
				{
					// Without an offset, the date's midnight is read in the default time zone and
					// converted to UTC.
					dateFrom = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(((DateTime)date).Date, sTimeZoneInfo, TimeZoneInfo.Utc.Id);
				}
			}

			// The window always spans exactly 24 hours from its start.
			dateTo = dateFrom.AddDays(1);

			// When ignoreAct is not given, 0 is passed.
			double hours = person.NonReportedTimeHours(ignoreAct.HasValue ? ignoreAct.Value : 0, dateFrom, dateTo);
			// A negative result is returned as an empty string instead of a formatted duration.
			if (hours < 0)
				return Json(new { value = "" });

            return Json(new { value = Models.WorkTimeCostModel.Format(TimeSpan.FromHours(hours)) });
        }
    }
}
