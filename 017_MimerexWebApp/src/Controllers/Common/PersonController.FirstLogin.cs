/*
 * Handles the posted first-login form by saving the chosen locale as the current person's
 * preferred language, then redirecting through the Account controller's return-url action.
 */
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common;

public partial class PersonController : Infrastructure.Controller
{
    [HttpPost]
    public ActionResult OnUserFirstLogin(Mimerex.WebApp.ViewModels.Common.UserFirstLoginViewModel viewModel, string returnUrl = "")
    {
        this.currentPersonService.UpdatePreferredLanguage(viewModel.LocaleId);
        // The returnUrl goes on as a route value, empty by default, so the Account action picks
        // the final destination.
        return this.RedirectToAction(nameof(Mimerex.WebApp.Controllers.Common.AccountController.RedirectByReturnUrl), "Account", new {
            returnUrl = returnUrl
        });
    }
}
