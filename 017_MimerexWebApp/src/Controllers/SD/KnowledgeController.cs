/*
 * Serves the SD module's knowledge-base articles over MVC. It shows an article as a full page or a
 * partial view, optionally machine-translated, records views and ratings, resets statistics, and
 * creates, edits, removes and restores articles. Read paths load the article with
 * Knowledge.GetArticle and fall back to the untranslated article when translation fails. They then
 * rewrite the article HTML's images through the section service and build the command bar through
 * the commands wrapper service. Translation problems become model errors under the
 * "TranslationError" key, while failed permission checks throw CustomHttpException with 403. The
 * Edit post stamps the modifier and dates, validates the form, requires a service attachment from
 * non-root administrators, then calls Execute and redirects.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Security.Cryptography;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.SD;
using Mimerex.API.SD.Exceptions;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class KnowledgeController : Infrastructure.Controller
    {
        private readonly ISectionService sectionService;
        private readonly IKnowledgeBaseRepository knowledgeBaseRepository;
        private readonly IKnowledgeBaseService knowledgeBaseService;
        private readonly ICommandsWrapperService commandsWrapperService;

        /// <summary>
        /// The base constructor receives the "knowledgeBase" key and AppIds.SD. The heading set
        /// here is only a default, and Index replaces it with the article title.
        /// </summary>
        public KnowledgeController(ISectionService sectionService, IKnowledgeBaseRepository knowledgeBaseRepository, IKnowledgeBaseService knowledgeBaseService, ICommandsWrapperService commandsWrapperService) : base("knowledgeBase", AppIds.SD)
        {
            this.commandsWrapperService = commandsWrapperService;
            ViewBag.Heading = Resources.Localization.KnowledgeBase;
            this.sectionService = sectionService;
            this.knowledgeBaseRepository = knowledgeBaseRepository;
            this.knowledgeBaseService = knowledgeBaseService;
        }

        /// <summary>
        /// A null translate lets the current person decide. insertIntoActModal only reaches the
        /// model on Ajax requests, which get the partial view.
        /// </summary>
        public async Task<ActionResult> Index(int id, bool? translate = null, bool insertIntoActModal = false, CancellationToken cancellationToken = default)
        {
            // The linked source cancels when either the caller's token or the client's disconnect
            // fires. The using declaration disposes it when the method returns.
            using var cancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            // The current person's read permission is checked asynchronously before any article
            // data is loaded, and a refusal becomes a 403.
            if (!await Article.CanReadAsync(id, PersonPrincipal.CurrentPersonId, cancelSource.Token))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledge);
            }
            // A zero or negative id produces an empty response with no view.
            if (id <= 0)
            {
                return new EmptyResult();
            }

            // For example, a person for whom IsOnlyRequester returns true and who passes no
            // translate flag gets _translate = true and so sees the translated article by default.
            bool _translate = translate ?? PersonPrincipal.CurrentPerson.IsOnlyRequester();
            Knowledge knowledge = Knowledge.GetArticle(id, _translate);
            // When the translated fetch reports it cannot translate, the article's own
            // errorMessage becomes a model error. The article is then fetched again untranslated
            // so the page still renders.
            if (_translate && !knowledge.canTranslate)
            {
                ModelState.AddModelError("TranslationError", knowledge.errorMessage);
                knowledge = Knowledge.GetArticle(id, false);
            }

            if (knowledge != null)
            {
                // An article without HTML but with plain text in mArticle gets HTML built from
                // that text. The text is encoded first, so any markup inside it is escaped before
                // the paragraph tags are added.
                if (knowledge.HtmlArticle == null && !String.IsNullOrEmpty(knowledge.mArticle))
                {
                    knowledge.HtmlArticle = StringLib.LinesForParagraphs(StringLib.HtmlEncode2(knowledge.mArticle, true));
                }
                if (knowledge.HtmlArticle != null)
                {
                    // Image markup in the article is rewritten with the "articleContentAlignment"
                    // alignment class.
                    knowledge.HtmlArticle = sectionService.EditImgHtml(knowledge.HtmlArticle, "articleContentAlignment");
                }

            }

            // A removed article (Removed has a value) is shown only to people with knowledge
            // rights on it. Everyone else gets a 403.
            if (!Knowledge.HaveKnowledgeRights(id, PersonPrincipal.CurrentPerson.iPersonId) && knowledge.Removed.HasValue)
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledge);
            }
            // ViewBag.ci carries the current culture name, for example "en-US".
            ViewBag.ci = System.Globalization.CultureInfo.CurrentCulture.ToString();
            ViewBag.Heading = knowledge.sArticle;
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/knowledge-base/knowledge");
            // The helper's second argument is true when the article was not machine-translated and
            // its locale differs from the person's locale. That is the case in which the command
            // bar can offer translation.
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.IndexKnowledge, new KnowledgeHelper(id, !knowledge.IsAutomaticallyTranslated && PersonPrincipal.CurrentPerson.LocaleId() != knowledge.LocaleId, false));
            // An explicit translate=true that yields no automatic translation adds a generic
            // error. This error can appear together with the canTranslate error added above.
            if (translate == true && !knowledge.IsAutomaticallyTranslated)
            {
                ModelState.AddModelError("TranslationError", Resources.Localization.SomethingIsNotRight + ". " + Resources.Localization.WeApologizeCheckBack);
            }
            if (IsAjaxRequest)
            {
                knowledge.isPopup = true;
                knowledge.InsertIntoActModal = insertIntoActModal;
                return PartialView("Index", knowledge);
            }
            else
            {
                knowledge.isPopup = false;
                return View("Index", knowledge);
            }
        }

        /// <summary>
        /// Shared loader for GetDetailContent and GetDetailCommands. Every exception except
        /// CustomHttpException is turned into a model error, and the article is then returned
        /// untranslated.
        /// </summary>
        private Knowledge GetKnowledge(int id, bool translate)
        {
            if (!PersonPrincipal.CurrentPerson.CanReadKnowledge(id))
            {
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledge);
            }

            try
            {
                var knowledge = Knowledge.GetArticle(id, translate);

                // The removed-article rule matches Index: without knowledge rights, a removed
                // article is refused.
                if (!Knowledge.HaveKnowledgeRights(id, PersonPrincipal.CurrentPerson.iPersonId))
                {
                    if (knowledge.Removed != null)
                    {
                        throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledge);
                    }
                }

                // The generic error is added only when the person prefers a language other than
                // the article's locale. Asking to translate an article already in the person's
                // language is therefore not flagged.
                if (translate && !knowledge.IsAutomaticallyTranslated
                               && PersonPrincipal.CurrentPerson.PrefersDifferentLanguage(knowledge.LocaleId))
                {
                    ModelState.AddModelError("TranslationError", Resources.Localization.SomethingIsNotRight + ". " + Resources.Localization.WeApologizeCheckBack);
                }

                if (translate && !knowledge.canTranslate)
                {
                    ModelState.AddModelError("TranslationError", knowledge.errorMessage);
                    knowledge = Knowledge.GetArticle(id, false);
                }

                // Unlike Index, this path does not build HtmlArticle from mArticle before the
                // images are rewritten.
                knowledge.HtmlArticle = sectionService.EditImgHtml(knowledge.HtmlArticle, "articleContentAlignment");
                return knowledge;
            }
            catch (TranslationRequestLenghtExceeded)
            {
                ModelState.AddModelError("TranslationError", Resources.Localization.CantTranslateTextIsTooLong);
            }
            catch (CustomHttpException)
            {
                throw;
            }

            catch
            {
                ModelState.AddModelError("TranslationError", Resources.Localization.SomethingIsNotRight + ". " + Resources.Localization.WeApologizeCheckBack);
            }

            // This line is reached only after a caught error. The untranslated fetch sits outside
            // the try, so an exception here propagates to the caller.
            return Knowledge.GetArticle(id, false);
        }

        [HttpGet]
        public ActionResult GetDetailContent(int id, bool translate = false)
        {
            if (id <= 0)
            {
                return new EmptyResult();
            }

            ViewBag.ci = System.Globalization.CultureInfo.CurrentCulture.ToString();
            var knowledge = GetKnowledge(id, translate);
            return PartialView("~/Views/Knowledge/Index.cshtml", knowledge);
        }

        [HttpPost]
        public async Task<ActionResult> FeedbackAsync(int id, bool? rating = null, CancellationToken cancellationToken = default)
        {
            using var cancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            // With a rating, the current person's rating is recorded; without one, only a view is
            // recorded. Either way the response is a 200 with no body.
            if (rating.HasValue)
            {
                await Article.FeedbackAsync(id, PersonPrincipal.CurrentPersonId, (bool)rating, cancelSource.Token);
            }
            else
            {
                await Article.ViewAsync(id, PersonPrincipal.CurrentPersonId, cancelSource.Token);
            }

            return Ok();
        }

        [HttpPost]
        public async Task<ActionResult> ResetStatisticsAsync(int id, CancellationToken cancellationToken = default)
        {
            using var cancelSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            // Resetting statistics requires manage rights on this particular article, not just
            // read rights.
            if (!PersonPrincipal.CurrentPerson.CanManageTargetKnowledge(id))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledgeEdit);
            }
            await Article.ResetStatisticsAsync(id, cancelSource.Token);

            return Ok();
        }

        [HttpGet]
        public ActionResult GetDetailCommands(int id, bool translate = false, bool openInPopup = false)
        {
            var knowledge = GetKnowledge(id, translate);

            // Example values: translate=false on an article that is not machine-translated gives
            // true. translate=true on a machine-translated article gives false. translate=true on
            // an article that is not machine-translated gives true only if the person prefers a
            // different language.
            bool translated = !translate && !knowledge.IsAutomaticallyTranslated;
            if (translate && !knowledge.IsAutomaticallyTranslated
                          && PersonPrincipal.CurrentPerson.PrefersDifferentLanguage(knowledge.LocaleId))
            {
                translated = true;
            }

            var commands = commandsWrapperService.SetCommands(CommandsForPage.IndexKnowledge, new KnowledgeHelper(id, translated, openInPopup));

            return PartialView("~/Views/Shared/Commands/_Commands.cshtml", commands);
        }

        /// <summary>
        /// Builds a transient Knowledge from the posted external article; nothing is loaded or
        /// saved. isPopup and IsExternal let the Index view render it as an external popup.
        /// </summary>
        [HttpPost]
        public ActionResult GetExternal(Models.ExternalArticle model)
        {
            ViewBag.Heading = model.Name;
            Knowledge knowledge = new Knowledge
            {
                sArticle = model.Name,
                mArticleAnnotation = model.Annotation,
                dArticleModified = model.Modified,
                Url = model.Url,
                isPopup = true,
                IsExternal = true
            };

            return PartialView("Index", knowledge);
        }

        /// <summary>
        /// The service's translateToUser value becomes Index's translate argument. Model errors
        /// added here stay in this controller's ModelState, which Index renders. Any exception from
        /// the first Index call, including its 403, lands in the general catch, and the
        /// untranslated Index call below then runs its checks again.
        /// </summary>
        public async Task<ActionResult> Translate(int id)
        {
            try
            {
                var translations = knowledgeBaseService.IsKnowledgeBaseTranslated(id);
                if (!translations.translationSuccess)
                {
                    ModelState.AddModelError("TranslationError", Resources.Localization.SomethingIsNotRight + ". " + Resources.Localization.WeApologizeCheckBack);
                }
                return await Index(id, translations.translateToUser);
            }
            catch (TranslationRequestLenghtExceeded)
            {
                ModelState.AddModelError("TranslationError", Resources.Localization.CantTranslateTextIsTooLong);
            }
            catch
            {
                ModelState.AddModelError("TranslationError", Resources.Localization.SomethingIsNotRight + ". " + Resources.Localization.WeApologizeCheckBack);
            }

            return await Index(id, false);
        }

        /// <summary>
        /// Creating an article needs the general manage-knowledge right. A positive sectionId
        /// pre-attaches that section, storing its id as a string and its name resolved in the
        /// person's locale.
        /// </summary>
        public ActionResult New(int sectionId = 0)
        {
            if (!PersonPrincipal.CurrentPerson.CanManageKnowledges())
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledgeCreate);
            }

            var model = new Knowledge();

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewKnowledge);
            if (sectionId > 0)
            {
                model.AttachedToServicesIds = sectionId.ToString();
                model.AttachedToServices = sectionService.GetSectionNames(new List<int>() { sectionId }, PersonPrincipal.CurrentPerson.LocaleId(), 1);
            }
            model.Order = 10;
            ViewBag.Heading = Resources.Localization.NewKnowledge;
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/knowledge-base/manage/new-knowledge");

            return View("~/Views/Knowledge/Edit.cshtml", model);
        }

        /// <summary>
        /// Editing needs manage rights on this article. Missing HTML is built from mArticle the
        /// same way Index builds it, so the editor always has HTML to show.
        /// </summary>
        public ActionResult Edit(int id)
        {
            if (!PersonPrincipal.CurrentPerson.CanManageTargetKnowledge(id))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledgeEdit);
            }

            Knowledge model = new Knowledge();

            model = Knowledge.GetArticle(id, false, true);
            (model.AttachedToServices, model.AttachedToServicesIds) = Knowledge.GetAttachedToServices(id);

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewKnowledge);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/knowledge-base/manage/edit-knowledge");
            if (model.HtmlArticle == null)
            {
                model.HtmlArticle = StringLib.LinesForParagraphs(StringLib.HtmlEncode2(model.mArticle, true));
            }
            ViewBag.Heading = Resources.Localization.EditKnowledge;

            return View("~/Views/Knowledge/Edit.cshtml", model);
        }

        /// <summary>
        /// An iArticleId of 0 marks a new article, which skips the per-article permission check.
        /// The author and creation date are filled in further down.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Edit(Knowledge model)
        {
            if (model.iArticleId != 0 && !PersonPrincipal.CurrentPerson.CanManageTargetKnowledge(model.iArticleId))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledgeEdit);
            }
            model.ModifierPersonId = PersonPrincipal.CurrentPersonId;
            // Both timestamps are stored through ToUtc.
            model.dArticleModified = DateTime.Now.ToUtc();
            model.ShowErrorMessageForServices = false;

            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.NewKnowledge);
            ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/knowledge-base/manage/edit-knowledge");

            if (model.iArticleId == 0)
            {
                model.liArticleAuthorPersonId = PersonPrincipal.CurrentPersonId;
                model.dArticleCreated = DateTime.Now.ToUtc();
                ViewBag.HelpUrl = Infrastructure.Help.GetUrl("ui/knowledge-base/manage/new-knowledge");
            }

            // When validation fails, the form is shown again with the attachment list reloaded
            // from the stored article.
            if (!Validate(ref model))
            {
                model.KnowledgeAttachments = Knowledge.GetKnowledgeAttachments(model.iArticleId, false, true);
                return View("~/Views/Knowledge/Edit.cshtml", model);
            }

            // Non-root administrators must attach at least one service. An empty value and the
            // string "-1" are both treated as no attachment and show the services error.
            if (!PersonPrincipal.CurrentPerson.IsKnowledgeBaseRootAdministrator())
            {
                if (string.IsNullOrEmpty(model.AttachedToServicesIds) || ("-1".Equals(model.AttachedToServicesIds)))
                {
                    model.ShowErrorMessageForServices = true;
                    model.KnowledgeAttachments = Knowledge.GetKnowledgeAttachments(model.iArticleId, false, true);
                    return View("~/Views/Knowledge/Edit.cshtml", model);
                }
            }

            try
            {
                model.Execute();

                // People with any section role are redirected to the saved article, through
                // PopupEmpty when model.Popup is set. Everyone else goes back to the KnowledgeBase
                // index.
                if (PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole())
                {
                    if (model.Popup)
                    {
                        return RedirectToAction("Index", "PopupEmpty", new { id = model.iArticleId, type = "Knowledge" });
                    }

                    return RedirectToAction("Index", "Knowledge", new { id = model.iArticleId });
                }

                return RedirectToAction("Index", "KnowledgeBase");
            }
            catch (ValidationException ex)
            {
                model.KnowledgeAttachments = Knowledge.GetKnowledgeAttachments(model.iArticleId, false, true);
                ModelState.AddModelError(string.Empty, ex.Message);
                return View("~/Views/Knowledge/Edit.cshtml", model);
            }
        }

        [HttpPost]
        public ActionResult ShowArticleSections(string sectionIds)
        {
            var model = new ArticleHdSectionsModel(sectionIds);
            return PartialView("~/Views/Sections/_SectionsList.cshtml", model);
        }

        /// <summary>
        /// Remove and Restore use the same permission check. Any failure in the model call becomes
        /// a 500 carrying the exception message, and success returns an empty body.
        /// </summary>
        public ActionResult Remove(int id)
        {
            if (!PersonPrincipal.CurrentPerson.CanManageTargetKnowledge(id))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledgeEdit);
            }
            try
            {
                Knowledge model = new Knowledge();
                model.Remove(id);
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        public ActionResult Restore(int id)
        {
            if (!PersonPrincipal.CurrentPerson.CanManageTargetKnowledge(id))
            {
                throw new CustomHttpException(HttpStatusCode.Forbidden, Resources.Localization.AccessDeniedToKnowledgeEdit);
            }
            try
            {
                Knowledge model = new Knowledge();
                model.RestoreRemoved(id);
                return new EmptyResult();
            }
            catch (Exception ex)
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Every check runs even after one fails, so the form reports each missing field at once.
        /// For example, with a valid ModelState, an empty sArticle and an empty HtmlArticle, two
        /// errors are added and the method returns false.
        /// </summary>
        private bool Validate(ref Knowledge model)
        {
            bool ret = true;
            if (!ModelState.IsValid)
            {
                ret = false;
            }

            if (string.IsNullOrEmpty(model.sArticle))
            {
                ModelState.AddModelError("sArticle", Resources.Localization.FillInThisField);
                ret = false;
            }

            if (string.IsNullOrEmpty(model.HtmlArticle))
            {
                ModelState.AddModelError("HtmlArticle", Resources.Localization.EnterKnowledgeText);
                ret = false;
            }

            return ret;
        }
    }
}
