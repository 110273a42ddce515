/*
 * Serves news posts in the SD module: listing, showing, creating, editing, hiding and emailing
 * them. Read actions first ask the API news service whether the current person can read the post.
 * Manage actions check NewsModel.ShowManageControl or NewsSingleModel.IsManagable. Either check
 * throws a Forbidden CustomHttpException on failure. The detail page loads its body and its
 * command bar through two separate GET actions, and both go through GetSingleNews, which falls
 * back to the untranslated post when translation fails. POST actions collect field errors in
 * ModelState, then run the model's Execute and redirect to ShowNews, or render the same view again
 * with the errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure.Data;
using Task = System.Threading.Tasks;
using Dapper;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Service;
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.API;
using Mimerex.API.Common.Model;

namespace Mimerex.WebApp.Controllers.SD {
    using Resources = Mimerex.WebApp.Resources.Localization;
    using NewsModel = Mimerex.WebApp.Models.NewsModel;
	[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
	public class NewsController : Infrastructure.Controller {
		/// <summary>
		/// Two INewsService types are injected: the WebApp one builds the detail model, and the API
		/// one (newsServiceAPI) answers read-permission checks.
		/// </summary>
		private readonly ISectionService sectionService;
        private readonly INewsService newsService;
        private readonly API.SD.Service.Interfaces.INewsService newsServiceAPI;
        private readonly ICommandsWrapperService commandsWrapperService;

		/// <summary>
		/// The base controller gets the "news" name and the SD application id; the heading set here
		/// is set again by Index.
		/// </summary>
		public NewsController(ISectionService sectionService, INewsService newsService, API.SD.Service.Interfaces.INewsService newsServiceAPI, ICommandsWrapperService commandsWrapperService) : base("news", AppIds.SD) {
            this.commandsWrapperService = commandsWrapperService;
            ViewBag.Heading = Resources.News;
			this.sectionService = sectionService;
            this.newsService = newsService;
            this.newsServiceAPI = newsServiceAPI;
		}

		public ActionResult Index() {
			var model = new NewsModel();

			// The model's ManageControl flag picks between the management command set and an empty
			// navigation bar.
			if (model.ManageControl) {
				ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.IndexNews);
			} else {
				ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.Empty);
			}
            ViewBag.HelpUrl = Help.GetUrl("ui/news");
			ViewBag.Heading = Resources.News;
			return View(model);
		}

        /// <summary>
        /// Only the permission check happens here; the post's content and commands are fetched
        /// later by GetDetailContent and GetDetailCommands.
        /// </summary>
        public ActionResult ShowNews(int id) {
            if (!this.newsServiceAPI.CanUserRead(id, null, PersonPrincipal.CurrentPersonId)) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            ViewBag.HelpUrl = Help.GetUrl("ui/news/current-news");

            var model = this.newsService.GetNewsDetail(id, null);
            return View("~/Views/Shared/Detail/Index.cshtml", model);
		}

        [HttpGet]
        public ActionResult GetDetailContent(int id, bool translate = false, int? providerId = null)
        {
            NewsSingleModel model;
            if (providerId != null)
            {
                model = NewsSingleModel.GetSingleNewsFromProvider(id, providerId.Value);
                model.ReadNews(providerId.Value);
            }
            else
            {
                if (!this.newsServiceAPI.CanUserRead(id, null, PersonPrincipal.CurrentPersonId))
                {
                    throw new CustomHttpException(HttpStatusCode.Forbidden);
                }
                model = GetSingleNews(id, translate);
                model.ReadNews(-1);
            }
            return PartialView("~/Views/News/ShowSingleNews.cshtml", model);
        }

        [HttpGet]
        public ActionResult GetDetailCommands(int id, bool translate = false, bool openInPopup = false)  {
            if (!this.newsServiceAPI.CanUserRead(id, null, PersonPrincipal.CurrentPersonId)) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            var singleNews = GetSingleNews(id, translate);
            // Example: translate=false on a post that is not auto-translated gives true, so a
            // Translate command can be offered. translate=true gives false unless the condition
            // below holds.
            bool? needToTranslate = !translate && !singleNews.IsAutomaticallyTranslated;
            // This is the same condition under which GetSingleNews records a translation error, so
            // the Translate command stays available after a failed translation.
            if (translate && !singleNews.IsAutomaticallyTranslated && PersonPrincipal.CurrentPerson.PrefersDifferentLanguage(singleNews.LocaleId))
            {
                needToTranslate = true;
            }
            CommandsWrapper NavigationCommands;
            if (singleNews.Manage)
            {
                // Managers get the full command set. The NewsHelper translate flag also requires
                // the activation, the database setting, and the person's locale to differ from the
                // post's locale.
                NavigationCommands = commandsWrapperService.SetCommands(CommandsForPage.IndexNew, new NewsHelper(singleNews.id, singleNews.ShowEndDate.HasValue, needToTranslate == true && ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled && PersonPrincipal.CurrentPerson.LocaleId() != singleNews.LocaleId, openInPopup));
            }
            else
            { 
                // Non-managers see at most the Translate command, and only under the same four
                // conditions used for managers above.
                NavigationCommands = commandsWrapperService.SetCommands(needToTranslate == true && ActivationHelper.IsAutomaticContentTranslationActivated && DbProperty.AutomaticContentTranslation_Enabled && PersonPrincipal.CurrentPerson.LocaleId() != singleNews.LocaleId ? CommandsForPage.Translate : CommandsForPage.Empty, singleNews.id);
            }
            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", NavigationCommands);
           
        }

        /// <summary>
        /// The errors are added to ModelState instead of being thrown, so the caller always gets a
        /// model. Any exception, not only the length one, leads to a second load with
        /// translate=false. Only the successful path passes the HTML through EditImgHtml with the
        /// ".news-content" selector; the fallback model keeps its original HtmlText.
        /// </summary>
        private NewsSingleModel GetSingleNews(int id, bool translate) {
            try {
                NewsSingleModel singleNewsModel = NewsSingleModel.GetSingleNews(id, translate);
                if (translate && !singleNewsModel.IsAutomaticallyTranslated && PersonPrincipal.CurrentPerson.PrefersDifferentLanguage(singleNewsModel.LocaleId))
                {
                    ModelState.AddModelError("TranslationError", Resources.SomethingIsNotRight + ". " + Resources.WeApologizeCheckBack);
                }
                singleNewsModel.HtmlText = sectionService.EditImgHtml(singleNewsModel.HtmlNewsWithIntextImages, ".news-content");
                return singleNewsModel;
            } catch(TranslationRequestLenghtExceeded) {
                ModelState.AddModelError("TranslationError", Resources.CantTranslateTextIsTooLong);
            } catch
            {
                ModelState.AddModelError("TranslationError", Resources.SomethingIsNotRight + ". " + Resources.WeApologizeCheckBack);
            }
            return NewsSingleModel.GetSingleNews(id, false);
        }

        public ActionResult Manage() {
            if (!NewsModel.ShowManageControl()) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

            var model = new NewsManageModel();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ManageNews);
			// Ajax callers get the model as JSON with no help link; normal requests get the Manage
			// view.
			if(IsAjaxRequest) {
                return Json(model);
            }
			else {
				ViewBag.HelpUrl = Help.GetUrl("ui/news/manage");
				return View("Manage", model);
			}
		}

		public ActionResult New() {
			if (!NewsModel.ShowManageControl()) {
				throw new CustomHttpException(HttpStatusCode.Forbidden);
			}

			var model = new NewsNewModel();
		
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewNewsPost);

            ViewBag.Heading = Resources.NewNewsPost;
            ViewBag.HelpUrl = Help.GetUrl("ui/news/manage/new-news");

			if(IsAjaxRequest) {
                return Json(model);
            }
			else {
                return View(model);
			} 
        }

        /// <summary>
        /// The navigation is set before the validity check, so both the error view and the success
        /// path have the command bar.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult New(NewsNewModel model) {
            if (!NewsModel.ShowManageControl()) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            ViewBag.Heading = Resources.NewNewsPost;
            ViewBag.HelpUrl = Help.GetUrl("ui/news/manage/new-news");

            if (String.IsNullOrEmpty(model.Subject)) {
                ModelState.AddModelError("Subject", Resources.EnterNewsSubject);
            }
            if (!model.EndShowDate.Validate()) {
                ModelState.AddModelError("ShowEndDate", Resources.InvalidFormat);
            }
            // A "-1" section list is rejected the same way as an empty one.
            if (String.IsNullOrEmpty(model.AttachedToServicesIds) || model.AttachedToServicesIds == "-1") {
                ModelState.AddModelError("AttachedToServices", Resources.ChooseHdSectionsForNews);
            }
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewNewsPost);
            if (this.ModelState.IsValid) {
                try {
                    model.Execute();
                    return RedirectToAction("ShowNews", new { Id = model.id });
                } catch(Mimerex.API.SD.Exceptions.ValidationException ex) {
                    ModelState.AddModelError(String.Empty, ex.Message);
                    return View(model);
                }
            }

            return View(model);
        }

        public ActionResult Edit(int id) {
            if (!NewsSingleModel.IsManagable(id)) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }

			var model = new NewsEditModel(id);
			// The section rows are joined into a comma list, e.g. ids 3 and 7 become "3,7". The
			// list is then parsed back with ToIntList to fetch Online section names in the
			// person's locale.
			var sectionIds = GetListOfSectionsForNews(model.SingleNews.id);
			var attachedServiceIds = sectionIds.Select(m => m.HdSectionId);
			model.AttachedToServicesIds = String.Join(",", attachedServiceIds);
			model.AttachedToServices = sectionService.GetSectionNames(model.AttachedToServicesIds.ToIntList(), PersonPrincipal.CurrentPerson.LocaleId(), (int)HdSectionType.Online);

			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewNewsPost);
			ViewBag.Heading = Resources.Edit;
			ViewBag.HelpUrl = Help.GetUrl("ui/news/manage/edit-news");

			if(IsAjaxRequest) {
                return Json(model);
            } else {
				return View(model);
			}
		}

		/// <summary>
		/// If exactly one NewsHdSection row for the post has a null HdSectionId, the post is
		/// treated as attached to every section. The result is then every non-removed section where
		/// the current person has SLA access or is a solver, operator or manager. UNION removes
		/// duplicate section/person pairs. Because of the LEFT JOIN, an id with no tHdSection row
		/// also passes the removed-date filter. A count of 0 or 2 or more returns the post's
		/// explicit section rows instead. Both queries expose the column as HdSectionId, which Edit
		/// reads from the dynamic rows.
		/// </summary>
		static IEnumerable<dynamic> GetListOfSectionsForNews(int newsId) {
            using (ScopeInfo scopeInfo = ConnectionScope.Get()) {
                int allSectionsRowsCount = scopeInfo.Connection.Query<int>("select count(*) from NewsHdSection where NewsId = @newsId and HdSectionId is null", new { newsId }, scopeInfo.Transaction).FirstOrDefault();
                if (allSectionsRowsCount == 1)
                {
                    return scopeInfo.Connection.Query(@"select ST.iHdSectionId HdSectionId
				from
				(select liSlaAccessHdSectionId iHdSectionId, liSlaAccessPersonId iPersonId from vSlaAccess
                union
				select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionSolver
				union
				select HdSectionId iHdSectionId, PersonId iPersonId from vHdSectionOperator
				union
				select HdSectionId iHdSectionId, PersonId iPersonId from HdSectionManager) ST
				left join tHdSection HDS on HDS.iHdSectionId = ST.iHdSectionId
				where HDS.dHdSectionRemoved is null and ST.iPersonId = @personId", new { personId = PersonPrincipal.CurrentPersonId }, scopeInfo.Transaction);
                } else
                {
                    return scopeInfo.Connection.Query("select HdSectionId from NewsHdSection where NewsId = @newsId", new { newsId }, scopeInfo.Transaction);
                }
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(NewsEditModel model) {
            if (!NewsSingleModel.IsManagable(model.id)) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            // Attachments are reloaded from the database before validation, so a re-rendered form
            // still lists them.
            model.AttachmentList = tDocument.GetBySingleNews(model.id, false, false, -1);

            ViewBag.Heading = Resources.Edit;
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewNewsPost);
            ViewBag.HelpUrl = Help.GetUrl("ui/news/manage/edit-news");

            if (String.IsNullOrEmpty(model.SingleNews.Subject)) {
                ModelState.AddModelError("SingleNews.Subject", Resources.EnterNewsSubject);
            }
            if (!model.EndShowDate.Validate()) {
                ModelState.AddModelError("EndShowDate", Resources.InvalidFormat);
            }
            if (String.IsNullOrEmpty(model.AttachedToServicesIds) || model.AttachedToServicesIds == "-1") {
                ModelState.AddModelError("AttachedToServices", Resources.ChooseHdSectionsForNews);
            }

            if (this.ModelState.IsValid) {
                try {
                    model.Execute();
                    // Popup edits end on the empty popup view instead of redirecting to the detail
                    // page.
                    if (model.Popup) {
                        return View("PopupEmpty");
                    }
                    return RedirectToAction("ShowNews", new { Id = model.id });
                } catch(Mimerex.API.SD.Exceptions.ValidationException ex) {
                    ModelState.AddModelError(String.Empty, ex.Message);
                    return View(model);
                }
            }
            return View(model);
        }

		[HttpPost, ValidateAntiForgeryToken]
		public ActionResult Hide(int id) {
			if (!NewsSingleModel.IsManagable(id)) {
				throw new CustomHttpException(HttpStatusCode.Forbidden);
			}

			// The result of NewsModel.Hide is returned to the client as JSON.
			return Json(NewsModel.Hide(id));
        }

		public ActionResult IsEditable(int id) {
			// Returns the permission result as JSON rather than throwing, so the client can query
			// it without getting an error.
			return Json(NewsSingleModel.IsManagable(id));
		}

		public ActionResult Send(int id) {
            if (!this.newsServiceAPI.CanUserRead(id, null, PersonPrincipal.CurrentPersonId)) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            var sendModel = new NewsSendModel(id);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSend);
            ViewBag.Heading = Resources.SendNewsByEmail;
            ViewBag.HelpUrl = Help.GetUrl("ui/news/manage/send-news");

            return View(sendModel);
		}

		[HttpPost, ValidateAntiForgeryToken]
		public ActionResult Send(NewsSendModel model) {
            if (!this.newsServiceAPI.CanUserRead(model.NewsId, null, PersonPrincipal.CurrentPersonId)) {
                throw new CustomHttpException(HttpStatusCode.Forbidden);
            }
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.OnlySubmitSend);
            ViewBag.Heading = Resources.SendNewsByEmail;
            ViewBag.HelpUrl = Help.GetUrl("ui/news/manage/send-news");

            // At least one recipient group must be chosen, and specific recipients need a
            // non-empty list. Example: SectionTeam=true with SpecificRecipients=true and empty
            // Recipients still fails.
            if (!model.SectionRequesters && !model.SectionTeam && !model.SpecificRecipients
                            || (model.SpecificRecipients && String.IsNullOrEmpty(model.Recipients))) {
				// The form is rebuilt from NewsId with only the three flags copied, so any typed
				// recipient text is not carried over.
				var newModel = new NewsSendModel(model.NewsId);
				newModel.SpecificRecipients = model.SpecificRecipients;
				newModel.SectionRequesters = model.SectionRequesters;
				newModel.SectionTeam = model.SectionTeam;
                ModelState.AddModelError(string.Empty, Resources.SelectNewsRecipients);
                return View(newModel);
            }
            // Execute is not wrapped in a try here, unlike New and Edit, so its exceptions
            // propagate from the action.
            model.Execute();
    		if (model.Popup) {
                return View("PopupEmpty");
            }
            return RedirectToAction("ShowNews", new { Id = model.NewsId });
		}

		[HttpPost]
    	public ActionResult ShowNewsSections(string sectionIds) {
    		// The raw sectionIds string is passed unparsed to NewsSectionsModel, which builds the
    		// list shown in the sections partial.
    		var hdSectionsModel = new NewsSectionsModel(sectionIds);
    		return PartialView("~/Views/Sections/_SectionsList.cshtml", hdSectionsModel);
		}
	}
}
