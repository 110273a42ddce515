/*
 * Serves a suggest field that picks people from a role. A "suggestion" request matches role
 * members against typed text, while a "value" request turns stored ids back into display entries.
 * Both return the same SuggestPersonModel shape as JSON, and any other type is rejected as a bad
 * request.
 */
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        [HttpPost]
        public async Task<JsonResult> SuggestPersonFromGroup(SuggestQueryModel model, CancellationToken cancellationToken, int roleId, bool rightLimitation = true)
        {
            PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, [new AppOperationData("roleId", roleId)], this, nameof(SuggestPersonFromGroup));

            // Links the action token with request abortion so that a dropped client stops the
            // per-id lookups below; only the value branch uses it.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                var suggests = new List<SuggestPersonModel>();

                var roleMembers = tPerson.SuggestRoleMembers(roleId, model.Query, false);

                // At most 50 entries are returned, in the order the role query gives them, and the
                // email falls back to the second address when the first is empty.
                foreach (var s in roleMembers.Take(50))
                {
                    suggests.Add(new SuggestPersonModel(s.PersonId, s.DisplayLine1, string.IsNullOrEmpty(s.DisplayLine2) ? string.Empty : s.DisplayLine2, s.PersonPortraitHash, string.IsNullOrEmpty(s.PersonEmail) ? s.PersonEmail2 : s.PersonEmail));
                }

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<SuggestPersonModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first delimiter character splits the query. For example, with
                    // delimiter "," the query "12,7" looks up 12 and then 7, and a non-numeric
                    // piece makes int.Parse throw.
                    var ids = model.Query.Split(model.Delimiter[0]);

                    foreach (var id in ids)
                    {
                        var s = await tPerson.SuggestOneAsync(int.Parse(id), cancellationSource.Token);

                        // Ids that resolve to nothing are skipped, so the result can be shorter
                        // than the id list.
                        if (s != null)
                            suggests.Add(new SuggestPersonModel(s.PersonId, s.DisplayLine1, string.IsNullOrEmpty(s.DisplayLine2) ? string.Empty : s.DisplayLine2, s.PersonPortraitHash, string.IsNullOrEmpty(s.PersonEmail) ? s.PersonEmail2 : s.PersonEmail));
                    }
                }

                return Json(suggests);
            }
            else
                throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }
    }
}
