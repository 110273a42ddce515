/*
 * Sends the administration entry point on to a destination chosen for the signed-in person, or to
 * the site root when none applies.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common
{
    public class AdministrationController : Infrastructure.Controller
    {
        public AdministrationController() : base("", AppIds.Admin) { }

        public ActionResult Index()
        {
            var action = PersonPrincipal.CurrentPerson.GetAdministrationRedirectAction();
            if (action != null)
            {
                // Key is used as the action name and Value as the controller name.
                return RedirectToAction(action.Value.Key, action.Value.Value);
            }

            return Redirect("~/");
        }
    }
}
