/*
 * Returns one account record for the SD module, or a 404 if no record exists for the id. The
 * format depends on the request: JSON when the Accept header lists application/json, a partial
 * view for AJAX requests, and a full view otherwise.
 */
using System.Linq;
using System.Net;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class CompanyController: Controller
    {
        public CompanyController()
            : base("teamManagement", AppIds.SD)
        {
        }

        public ActionResult Detail(int id, bool modal = true)
        {
            Mimerex.API.Common.Model.Database.tAccount item = Mimerex.API.Common.Model.Database.tAccount.Get(id);
            if (item == null)
                throw new Infrastructure.CustomHttpException(HttpStatusCode.NotFound);

            // JSON is checked before the AJAX flag, so an AJAX request that accepts
            // application/json gets JSON rather than a partial view.
            if (Request.GetTypedHeaders().Accept.Any(x => (x.MediaType.Value == "application/json")))
            {
                return Json(item);
            }
            if (IsAjaxRequest)
            {
                return PartialView(item);
            }
            else
            {
                return View(item);
            }
        }
    }
}
