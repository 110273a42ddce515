/*
 * Serves an Ajax person-suggest field. In "suggestion" mode it searches applicants by the query
 * text, keeps the first 50 hits, and optionally drops anyone lacking an SLA for the listed
 * sections. In "value" mode it turns a delimited list of person ids back into display entries.
 * Both modes build the same SuggestPersonModel shape and return it as JSON, and any other type
 * ends in a 500 response.
 */
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        #region Ajax
        public async Task<JsonResult> SuggestApplicant(SuggestQueryModel model, int? personId, CancellationToken cancellationToken, string sectionIds = null, bool respectSLA = false)
        {
            Mimerex.WebApp.Infrastructure.Middlewares.PerformanceHelper.AddPerformanceHeadersForSuggestField(Response, model, [], this);

            // Linking lets the database calls stop when either the caller's token or the client
            // disconnecting cancels the request.
            CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            if (model.Type == "suggestion")
            {
                // A null query becomes an empty string and a missing personId becomes 0 before the
                // search runs.
                var results = await Mimerex.WebApp.Models.Database.tPerson.SuggestApplicantAsync(model.Query == null ? "" : model.Query, personId == null ? 0 : personId.Value, cancellationSource.Token);
                var suggests = new List<SuggestPersonModel>();

                foreach (var foundPerson in results.Take(50))
                {
                    // The second display line is normalized to empty, and the primary email falls
                    // back to the secondary one when it is empty.
                    suggests.Add(new SuggestPersonModel(foundPerson.PersonId, foundPerson.DisplayLine1, string.IsNullOrEmpty(foundPerson.DisplayLine2) ? string.Empty : foundPerson.DisplayLine2, foundPerson.PersonPortraitHash, string.IsNullOrEmpty(foundPerson.PersonEmail) ? foundPerson.PersonEmail2 : foundPerson.PersonEmail));
                }

                if (respectSLA && sectionIds != null)
                {
                    // For example "3,7,3" gives [3, 7]; an entry that is not an integer makes
                    // int.Parse throw.
                    var sectionIdsList = sectionIds.Split(',').Select(int.Parse).Distinct().ToList();
                    foreach (int sectionId in sectionIdsList)
                    {
                        // The filters run one after another, so a person survives only with an SLA
                        // in every listed section.
                        suggests.RemoveAll(m => !Mimerex.WebApp.Models.Database.tPerson.HasAnySla(m.Id, sectionId));
                    }
                }

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                var suggests = new List<SuggestPersonModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits the query, and each piece must
                    // parse as an int; ids with no match are skipped without error.
                    var parts = model.Query.Split(model.Delimiter[0]);
                    foreach (var part in parts)
                    {
                        var foundPerson = await Mimerex.WebApp.Models.Database.tPerson.SuggestOneAsync(int.Parse(part), cancellationSource.Token);
                        if (foundPerson != null)
                        {
                            suggests.Add(new SuggestPersonModel(foundPerson.PersonId, foundPerson.DisplayLine1, string.IsNullOrEmpty(foundPerson.DisplayLine2) ? string.Empty : foundPerson.DisplayLine2, foundPerson.PersonPortraitHash, string.IsNullOrEmpty(foundPerson.PersonEmail) ? foundPerson.PersonEmail2 : foundPerson.PersonEmail));
                        }
                    }
                }

                return Json(suggests);
            }
            else
            {
                throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
            }

        }
        #endregion

    }
}
