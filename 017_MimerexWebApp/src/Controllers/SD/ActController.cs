using System.Net;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.SD
{
    /// <summary>
    /// A ticket's diary entries (acts): one entry's detail (route "Act/{id}"), a new message, note or
    /// call, the edit of an entry and its removal. The work is done by ActDetailModel, ActNewModel,
    /// ActEditModel and DeleteActModel.
    /// </summary>
    public class ActController : Controller
    {
        public ActController()
            : base("tickets", Models.AppIds.SD)
        {
        }

        // GET: /Act/{id}
        public ActionResult Index(int id, ActDetailModel.ActType? type = null, int? ticketId = null, bool translate = false, bool popup = false)
        {
            if (!ActDetailModel.CanReadAct(id, type, PersonPrincipal.CurrentPersonId))
            {
                return StatusCode((int)HttpStatusCode.Forbidden);
            }

            var model = ActDetailModel.LoadAct(id, type, ticketId, translate);
            if (model == null)
            {
                return NotFound();
            }

            ViewBag.ShowNavigation = !popup;
            // the entry's commands (edit, reply, forward, remove, translate)
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.ActDetail, model, translate);
            return PView(model);
        }

        /// <summary>
        /// The form of a new entry of a ticket (id). The links name the kind as kind, actKindId,
        /// iActKindId, actionKind or actKind, and the sending mode as sendingMode, mode, message,
        /// actionOperation or actOperation (the values of ActNewModel.SendingModes). A reply or a
        /// forward names the answered entry by iReplyActId, tikId or actId (the entry page's Reply and Forward),
        /// or by id with sendAsReply.
        /// </summary>
        [HttpGet]
        public ActionResult New(int id = 0, int? kind = null, int? actKindId = null, int? iActKindId = null, int? actionKind = null,
            ActNewModel.SendingModes? sendingMode = null, ActNewModel.SendingModes? mode = null, int? message = null, int? actionOperation = null,
            int? iReplyActId = null, bool sendAsReply = false, string replyAction = null, string replyTo = null,
            string to = null, int? stateId = null, string body = null, bool loadFromCache = false, string cacheId = null,
            bool popup = false, int? tikId = null, int? actKind = null, int? actOperation = null, int? actId = null)
        {
            var newKind = (tActKind.ActKind?)(kind ?? actKindId ?? iActKindId ?? actionKind ?? actKind);
            var sending = sendingMode ?? mode ?? (ActNewModel.SendingModes?)(message ?? actionOperation ?? actOperation);

            if (loadFromCache && !string.IsNullOrEmpty(cacheId) && CacheUtil.TryGetFromCache(CacheIdUtils.SendMessageBody(cacheId), out string cachedBody))
            {
                body = cachedBody;
            }

            ActNewModel model;
            int? replyActId = iReplyActId ?? tikId ?? actId ?? (sendAsReply ? id : null);
            if (replyActId.HasValue)
            {
                var act = tAct.Get(replyActId.Value);
                if (act == null)
                {
                    return NotFound();
                }
                var replyMode = sending ?? (replyAction == nameof(ActNewModel.SendingModes.ReplyToAll) ? ActNewModel.SendingModes.ReplyToAll : ActNewModel.SendingModes.ReplyMessage);
                model = new ActNewModel(act, replyMode, replyTo ?? to, false);
            }
            else if (sending.HasValue && sending != ActNewModel.SendingModes.None)
            {
                model = new ActNewModel(id, sending.Value, to, body, stateId);
            }
            else
            {
                model = new ActNewModel(id, newKind);
            }

            model.IsAjaxRequest = IsAjaxRequest;
            ViewBag.Popup = popup;
            SetNewActCommands(model);
            return PView(model);
        }

        // the form's bar: send or OK, attachment, the act kind and the "Change status" choosers
        private void SetNewActCommands(ActNewModel model)
        {
            if (model.Ticket == null) return;
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.NewAct, new ActNewHelper(model.liActKindId ?? 0, model.liActHdTicketId, model.SelectedStateId));
        }

        [HttpPost]
        public ActionResult New(ActNewModel model)
        {
            SetNewActCommands(model);
            if (model.Type is null or tActKind.ActKind.Email)
            {
                return model.ValidateAndExecute(this) ?? EmptyResultView();
            }
            // a note, a call or another kind is stored without mail (ActNewModel.Execute)
            try
            {
                model.Execute();
            }
            catch (API.SD.Exceptions.ValidationException ex)
            {
                ModelState.AddModelError(string.Empty, ex.Message);
                return model.IsAjaxRequest ? PPartialView("_ActNewDetail", model) : PView(model);
            }
            // the state chosen asks its question first (ChangeStateFromAct left the move to it)
            if (model.OpenMoveToStateWindow)
            {
                return RedirectToAction("ChangeTicketState", "Ticket", new { id = model.liActHdTicketId, state = model.SelectedStateId });
            }
            if (IsDrawerRequest)
            {
                return EmptyResultView();
            }
            return model.IsAjaxRequest ? StatusCode(204) : RedirectToAction("Index", "Ticket", new { id = model.liActHdTicketId });
        }

        // GET: /Act/Edit/{id}
        [HttpGet]
        public ActionResult Edit(int id, bool popup = false, bool openedFromDiary = false)
        {
            ViewBag.Popup = popup;
            var model = new ActEditModel(id, openedFromDiary);
            // the form's commands (save, and attachments for its author)
            ViewBag.Navigation = CommandsWrapper.SetCommands(CommandsForPage.ActEdit, model);
            return PView(model);
        }

        [HttpPost]
        public ActionResult Edit(ActEditModel model)
        {
            model.Execute();

            if (model.OpenedFromDiary)
            {
                return RedirectToAction(nameof(Index), new { id = model.actId });
            }
            if (IsDrawerRequest)
            {
                return EmptyResultView();
            }
            return RedirectToAction("Index", "Ticket", new { id = model.TicketId });
        }

        // POST: /Act/Delete/{id} (the entry's "Remove act" command; DeleteActModel checks the right)
        [HttpPost]
        public ActionResult Delete(int id)
        {
            new DeleteActModel(id).Execute();
            return Json(true);
        }
    }
}
