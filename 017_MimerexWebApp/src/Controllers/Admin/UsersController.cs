/*
 * Serves the administration pages for people records. Index builds the page's navigation commands
 * and help link before rendering an empty UsersModel. GetDetail renders a shared detail partial.
 * Three POST actions each pass the raw ids string straight to a tPerson static method for bulk
 * remove or recover, hide and show, and reply with an empty body.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Users;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Admin
{
    /// <summary>
    /// Only callers in one of the three listed roles pass, and only under the named module
    /// combination.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
    public class UsersController : Infrastructure.Controller
    {
        private readonly ICommandsWrapperService commandsWrapperService;

        public UsersController(ICommandsWrapperService commandsWrapperService) : base("users", AppIds.Admin)
        {
            this.commandsWrapperService = commandsWrapperService;
        }

        public ActionResult Index()
        {
            ViewBag.Navigation = commandsWrapperService.SetCommands(CommandsForPage.UsersIndex);
            ViewBag.HelpUrl = Help.GetUrl("ui/administration/users");

            return View(new UsersModel());
        }

        public ActionResult GetDetail(int userId)
        {
            // There is no null check here, so whatever Get returns for an unknown id goes to the
            // view as is.
            var userDetails = UserDetailsModel.Get(userId);
            // The partial comes from the shared User views folder, not the Admin folder.
            return PartialView("~/Views/User/_Detail.cshtml", userDetails);
        }

        [HttpPost]
        public ActionResult RemoveOrRecover(string ids, bool remove)
        {
            // The remove flag picks which way the call goes: true removes and false recovers. The
            // ids string is passed unparsed, so its format is whatever tPerson expects.
            tPerson.RemoveOrRecoverMultiple(ids, remove);
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Hide(string ids)
        {
            tPerson.HideMultiple(ids);
            return new EmptyResult();
        }

        [HttpPost]
        public ActionResult Show(string ids)
        {
            tPerson.ShowMultiple(ids);
            return new EmptyResult();
        }
    }
}
