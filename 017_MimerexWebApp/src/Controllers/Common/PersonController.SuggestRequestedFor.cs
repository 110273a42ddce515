/*
 * Serves person autocomplete in two modes chosen by the query type. "suggestion" searches people
 * matching typed text within a section, optionally narrowed by person and account. "value" turns a
 * delimited list of person ids back into display entries. Both modes return the same suggestion
 * shape, and any other type ends in an internal-server-error exception.
 */
#nullable disable

using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.Global.Performance.Models;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Middlewares;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        public async Task<JsonResult> SuggestRequestedFor(SuggestQueryModel model, int? personId, int sectionId, int? accountId, CancellationToken cancellationToken)
        {
            PerformanceHelper.AddPerformanceHeadersForSuggestField(
                Response,
                model,
                personId.HasValue ? new[] { new AppOperationData("personId", personId.Value) } : [],
                this,
                nameof(SuggestRequestedFor));

            // Links the caller's token with the request-aborted token, so the lookups stop when
            // either one is cancelled.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                // A null query is sent as an empty string, and a missing personId as 0.
                IEnumerable<dynamic> persons = await tPerson.SuggestRequestedForAsync(model.Query == null ? "" : model.Query, sectionId, personId.HasValue ? personId.Value : 0, accountId, cancellationSource.Token);

                var lSuggests = new List<SuggestPersonModel>();

                // Caps the reply at 50 entries; for example, 120 matches give the first 50 in the
                // order returned.
                foreach (dynamic person in persons.Take(50))
                {
                    // An empty second display line becomes "", and the email falls back to
                    // PersonEmail2 when PersonEmail is null or empty.
                    lSuggests.Add(new SuggestPersonModel(person.PersonId, person.DisplayLine1, string.IsNullOrEmpty(person.DisplayLine2) ? "" : person.DisplayLine2, person.PersonPortraitHash, string.IsNullOrEmpty(person.PersonEmail) ? person.PersonEmail2 : person.PersonEmail));
                }

                return Json(lSuggests);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<SuggestPersonModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Splits on the first delimiter character only; for example, "12,7" with ","
                    // gives ids 12 and 7.
                    string[] lIds = model.Query.Split(model.Delimiter[0]);
                    foreach (string id in lIds)
                    {
                        // int.Parse throws on any non-numeric id, and ids that find no person are
                        // skipped.
                        dynamic person = await tPerson.SuggestOneAsync(int.Parse(id), cancellationSource.Token);
                        if (person != null)
                            suggests.Add(new SuggestPersonModel(person.PersonId, person.DisplayLine1, string.IsNullOrEmpty(person.DisplayLine2) ? "" : person.DisplayLine2, person.PersonPortraitHash, string.IsNullOrEmpty(person.PersonEmail) ? person.PersonEmail2 : person.PersonEmail));
                    }
                }

                return Json(suggests);
            }
            else
                throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
        }
    }
}
