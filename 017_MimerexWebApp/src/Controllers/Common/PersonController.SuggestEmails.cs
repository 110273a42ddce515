/*
 * Handles POST requests that turn a person lookup query into a JSON list of email suggestions,
 * choosing the lookup by the query's type. "suggestion" searches by the query text scoped to the
 * current person. "value" treats the query as delimited person ids and resolves each one. Any
 * other type raises a 400 error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        /// <summary>
        /// Get Suggestion of Person
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> SuggestEmails(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            // The linked source cancels the lookups when either the action's token or the request
            // abort fires.
            CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                var results = await tPerson.SuggestEmailsAsync(model.Query, PersonPrincipal.CurrentPersonId, cancellationSource.Token);

                List<SuggestPersonModel> suggestions = [];
                // The limit applies before the email filter, so rows without an email can leave
                // fewer than 50 suggestions.
                foreach (dynamic result in results.Take(50))
                {
                    // A row with no iPersonId gets id 0, and the last argument is passed as true.
                    if (!string.IsNullOrEmpty(result.sPersonEmail))
                        suggestions.Add(new SuggestPersonModel(result.iPersonId ?? 0, result.sPerson ?? string.Empty, result.sAccount ?? string.Empty, result.PersonPortraitHash, result.sPersonEmail, false, null, result.iPersonId == null));
                }

                return Json(suggestions);
            }
            else if (model.Type == "value")
            {
                List<SuggestPersonModel> suggests = [];

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits the query, so with "," the
                    // query "3,7" yields "3" and "7".
                    var ids = model.Query.Split(model.Delimiter[0]);
                    foreach (var id in ids)
                    {
                        // Each id is looked up in turn, awaiting one before the next, and
                        // int.Parse throws on any segment that is not an integer.
                        dynamic result = await tPerson.SuggestOneWithoutCustomAsync(int.Parse(id), cancellationSource.Token);
                        if (result != null && (!string.IsNullOrEmpty(result.sPersonEmail) || !string.IsNullOrEmpty(result.Email2)))
                        {
                            // Email2 is used only when sPersonEmail is empty.
                            var email = string.IsNullOrEmpty(result.sPersonEmail) ? result.Email2 : result.sPersonEmail;
                            suggests.Add(new SuggestPersonModel(result.PersonId, result.sPerson, result.sAccount ?? string.Empty, result.PersonPortraitHash, email));
                        }
                    }
                }

                return Json(suggests);
            }

            throw new Infrastructure.CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }
    }
}
