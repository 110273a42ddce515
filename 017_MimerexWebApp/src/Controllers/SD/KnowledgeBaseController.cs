/*
 * Serves the SD knowledge base: the index and management pages, article lists returned as partial
 * views, and single articles that are handed out only after a rights check for the current person.
 * Every list action calls IKnowledgeBaseService.GetArticlesAsync with the current person id, and a
 * search string is cleaned up before that call. Search results also put a count message in
 * ViewBag.SearchResult and a list of words to highlight on the model. Article actions call
 * Knowledge.HaveKnowledgeRights first and throw a Forbidden CustomHttpException when it fails.
 */
namespace Mimerex.WebApp.Controllers.SD {

	using Controllers;
	using System.Collections.Generic;
	using System.Linq;
	using System;
	using System.Threading.Tasks;
	using Service.SD.Interfaces;
	using Service.Common.Commands.Interfaces;
	using Infrastructure.Attributes;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Models;
	using Models.Commands;
	using System.Net;
	using Resources;
	using Infrastructure;
	using Mimerex.API.Utils;
	using Mimerex.Global;
	using System.Web;
	using Mimerex.Apps;
	using System.Security.Principal;
	using Microsoft.AspNetCore.Mvc;


	[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
	public class KnowledgeBaseController : Mimerex.WebApp.Infrastructure.Controller {

		#region Private fields

		private readonly IKnowledgeBaseService knowledgeBaseService;
		private readonly ICommandsWrapperService commandsWrapperService;

		#endregion

		#region Properties

		public Knowledge workingModel { get; set; }

		#endregion

		#region Constructors

		public KnowledgeBaseController(IKnowledgeBaseService knowledgeBaseService, ICommandsWrapperService commandsWrapperService) : base("knowledgeBase", AppIds.SD) {

			this.commandsWrapperService = commandsWrapperService;
			this.ViewBag.Heading = Localization.KnowledgeBase;
			this.knowledgeBaseService = knowledgeBaseService;
		}


		#endregion

		#region Public methods

		/// <summary>
		/// A non-null id becomes the section id on the model. AJAX requests get only the _Index
		/// partial, without the help URL.
		/// </summary>
		public ActionResult Index(int? id, string searchedText = null) {
			KnowledgeBaseModel model = new KnowledgeBaseModel(searchedText);
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.KnowledgeBaseIndex, null, null, null);
			ViewBag.TrackingID = ViewBag.GATrackingCode = GoogleAnalyticsModel.GetInstance().GetTrackingID();
			ViewBag.Heading = Localization.KnowledgeBase;
			if (id != null) {
				model.liHdTicketHdSectionIdKb = (Int32)id;
			}
			if (IsAjaxRequest) return PartialView("_Index", model);
			
			ViewBag.HelpUrl = Help.GetUrl("ui/knowledge-base");
			return View(model);
		}


		public ActionResult Manage() {
			// The permission check comes before any model is built, so a person without manage
			// rights gets Forbidden.
			if (!PersonPrincipal.CurrentPerson.CanManageKnowledges()) throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDeniedToKnowledgeBaseManage);
			ManageKnowledgeBaseModel model = new ManageKnowledgeBaseModel();
			ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.ManageKnowledge, null, null, null);
			ViewBag.HelpUrl = Help.GetUrl("ui/knowledge-base/manage");
			return View(model);
		}



		public async Task<ActionResult> GetKnowledgeListAsync(string searchedText = null, bool chooseArticle = false, bool subordinateServices = false, int? id = null, System.Threading.CancellationToken cancellationToken = default) {

			ViewBag.SearchResult = null;

			// The text is decoded first, so an encoded entity such as "&amp;" is searched as "&".
			searchedText = HttpUtility.HtmlDecode(searchedText);

			ViewData["chooseArticle"] = chooseArticle;

			if (!String.IsNullOrWhiteSpace(searchedText)) {

				searchedText = searchedText.Trim();

				// Runs of two or more whitespace characters, tabs included, become one space, so
				// "a   b" turns into "a b".
				var regEx = new Regex("\\s{2,}");
				searchedText = regEx.Replace(searchedText, " ");

				KnowledgeListModel model = await knowledgeBaseService.GetArticlesAsync(searchedText, PersonPrincipal.CurrentPersonId, subordinateServices, id, cancellationToken);
				// The count is always zero or more, so one of these two branches always sets the
				// message.
				if (model.KnowledgeTiles.Count > 0) {
					ViewBag.SearchResult = Localization.ArticlesSearchCount + ": " + model.KnowledgeTiles.Count.ToString();
				} else if (model.KnowledgeTiles.Count == 0) {
					ViewBag.SearchResult = Localization.NoArticleFound;
				}
				model.WordsToHighlight = new List<string>();
				// Splitting "db backup, sql" gives "db", "backup", "" and "sql". Words of two
				// characters or fewer are dropped, which leaves "backup" and "sql", longest first.
				// Each kept word is HTML-encoded.
				string[] words = searchedText.Split(' ', ',', ';');
				words = words.Where(word => word.Length > 2).OrderByDescending(word => word.Length).ToArray();
				foreach (string word in words) {
					model.WordsToHighlight.Add(StringLib.HtmlEncode2(word, true));
				}

				return PartialView("_ArticlesList", model);
			} else {
				// Blank or null text is searched as an empty string, with no result message and no
				// highlight words.
				var model = await knowledgeBaseService.GetArticlesAsync(String.Empty, PersonPrincipal.CurrentPersonId, subordinateServices, id, cancellationToken);
				return PartialView("_ArticlesList", model);
			}
		}



		public async Task<ActionResult> GetKnowledgeListFromSectionAsync(int? id, System.Threading.CancellationToken cancellationToken) {
			if (id != null) {
				// Section lists always pass false for subordinate services. A null id returns an
				// empty result and makes no service call.
				var model = await knowledgeBaseService.GetArticlesAsync(String.Empty, PersonPrincipal.CurrentPersonId, false, id, cancellationToken);
				return PartialView("_ArticlesList", model);
			}
			return new EmptyResult();
		}


		public ActionResult RedirectToArticleFromSDPortal(int articleId) {
			// A person without rights gets Forbidden, with the article id in the message.
			if (Knowledge.HaveKnowledgeRights(articleId, PersonPrincipal.CurrentPersonId)) {
				return this.Redirect(UrlHelper.Content("Knowledge", new { id = articleId }));
			} else {
				throw new CustomHttpException(HttpStatusCode.Forbidden, string.Format(Localization.AccessDeniedToArticle, articleId));
			}
		}


		public ActionResult KnowledgeSearch(ArticlesSearchModel model) {
			return PartialView("_ArticlesSearch", model);
		}


		public ActionResult SelectArticle(int id, string uploadId, Boolean isHtml = false) {
			if (Knowledge.HaveKnowledgeRights(id, PersonPrincipal.CurrentPersonId)) {
				SelectedKnowledge model = new SelectedKnowledge();
				// GetSelectedKnowledge returns the model that is used, and it replaces the empty
				// instance.
				model = model.GetSelectedKnowledge(id, uploadId);
				ViewBag.Heading = model.sArticle;
				// With isHtml false, HTML is stripped from HtmlArticle. With isHtml true, mArticle
				// is HTML-encoded instead. Each branch skips a null value.
				if (!isHtml) { if (model.HtmlArticle != null) { model.HtmlArticle = HtmlUtils.StripHtml(model.HtmlArticle); } } else { if (model.mArticle != null) { model.mArticle = StringLib.HtmlEncode2(model.mArticle, true); } };
				if (IsAjaxRequest) {
					// Only the JSON reply has prohibited in-text images removed. A non-AJAX
					// request is redirected to the Knowledge index, and the formatted model is
					// dropped.
					model.HtmlArticle = AttachmentHelper.RemoveProhibitedKBArticleIntextImages(model.HtmlArticle);
					return Json(model);
				}
				return this.RedirectToAction("Index", "Knowledge", new { id });
			}
			throw new CustomHttpException(HttpStatusCode.Forbidden, Localization.AccessDeniedToKnowledge);
		}
		#endregion

	}
}
