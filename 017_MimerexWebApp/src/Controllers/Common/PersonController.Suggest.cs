/*
 * Answers person lookups for a picker as JSON in one of two modes chosen by model.Type.
 * "suggestion" searches by typed text and returns at most fifty matches, and "value" turns a
 * delimited list of person ids back into entries. Any other type is answered with 400.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        [HttpPost]
        async public Task<JsonResult> Suggest(SuggestQueryModel model, CancellationToken cancellationToken, bool rightLimitation = true)
        {
            // Linking the action token with RequestAborted lets either one cancel the database
            // lookups.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                // rightLimitation defaults to true and is passed straight to the search.
                var records = await Database.tPerson.SuggestAsync(model.Query, null, false, null, cancellationSource.Token, rightLimitation);

                // Only the first fifty records are mapped. A missing second line becomes an empty
                // string, and a missing primary e-mail falls back to PersonEmail2.
                return Json(records.Take(50).Select(l => new SuggestPersonModel(l.PersonId, l.DisplayLine1,
                    (string.IsNullOrEmpty(l.DisplayLine2) ? string.Empty : l.DisplayLine2),
                    l.PersonPortraitHash, (string.IsNullOrEmpty(l.PersonEmail) ? l.PersonEmail2 : l.PersonEmail))));
            }
            else
            if (model.Type == "value")
            {
                var suggests = new List<SuggestPersonModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits, so "3,,4" gives an empty piece
                    // that int.Parse rejects, and an empty Delimiter throws.
                    var queries = model.Query.Split(model.Delimiter[0]);

                    foreach (var query in queries)
                    {
                        var record = await Database.tPerson.SuggestOneAsync(int.Parse(query), cancellationSource.Token);

                        // Ids with no match are dropped, so the reply can be shorter than the id
                        // list.
                        if (record != null)
                            suggests.Add(new SuggestPersonModel(record.PersonId, record.DisplayLine1,
                                (string.IsNullOrEmpty(record.DisplayLine2) ? string.Empty : record.DisplayLine2),
                                record.PersonPortraitHash, (string.IsNullOrEmpty(record.PersonEmail) ? record.PersonEmail2 : record.PersonEmail)));
                    }
                }

                return Json(suggests);
            }
            else
                throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }
    }
}
