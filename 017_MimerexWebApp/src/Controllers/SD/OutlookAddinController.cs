/*
 * Renders a page for the Outlook add-in in the SD area by wrapping the sender's email address in a
 * default page model.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.SD
{
	[AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
	public class OutlookAddinController : Infrastructure.Controller
	{
		public OutlookAddinController() : base("tickets", Models.AppIds.SD) { }

		public ActionResult Index(string senderEmail)
		{
			// If the request has no senderEmail value, model binding leaves it null, and it is
			// passed on unchanged.
			var model = new Models.DefaultPageModel(senderEmail);
			return View(model);
		}
	}
}
