/*
 * Returns person suggestions as JSON in one of two modes chosen by the query type: a text search,
 * or a lookup of person ids already chosen. Both modes build the same SuggestPersonModel list. A
 * missing second display line becomes an empty string, and the second email is used when the first
 * is empty.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Mimerex.WebApp.Infrastructure.Controller
    {
        public async Task<JsonResult> SuggestPersonForApproval(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            // The lookups stop when either the caller's token or the client's request abort fires.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                var suggestedPersons = await tPerson.SuggestPersonForApprovalAsync(model.Query, cancellationSource.Token);
                var suggests = new List<SuggestPersonModel>();
                // Only the first 50 search results are returned.
                foreach (var suggest in suggestedPersons.Take(50))
                {
                    suggests.Add(new SuggestPersonModel(suggest.PersonId, suggest.DisplayLine1, string.IsNullOrEmpty(suggest.DisplayLine2) ? string.Empty : suggest.DisplayLine2, suggest.PersonPortraitHash, string.IsNullOrEmpty(suggest.PersonEmail) ? suggest.PersonEmail2 : suggest.PersonEmail));
                }
                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<SuggestPersonModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first delimiter character splits the query. For example, Query
                    // "12,7" with Delimiter "," looks up 12 then 7, in that order, and each piece
                    // must parse as an integer or int.Parse throws.
                    var personIds = model.Query.Split(model.Delimiter[0]);
                    foreach (var personId in personIds)
                    {
                        var suggest = await tPerson.SuggestOneAsync(int.Parse(personId), cancellationSource.Token);
                        // Ids with no match are left out of the result.
                        if (suggest != null)
                        {
                            suggests.Add(new SuggestPersonModel(suggest.PersonId, suggest.DisplayLine1, string.IsNullOrEmpty(suggest.DisplayLine2) ? string.Empty : suggest.DisplayLine2, suggest.PersonPortraitHash, string.IsNullOrEmpty(suggest.PersonEmail) ? suggest.PersonEmail2 : suggest.PersonEmail));
                        }
                    }
                }
                // An empty or null Query returns an empty list.
                return Json(suggests);
            }
            else
                throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
        }
    }
}
