/*
 * Serves an email autocomplete endpoint that answers in one of two modes chosen by the posted
 * Type. In "suggestion" mode it searches people by the query text and adds two fixed entries that
 * stand for the requester and solver roles. In "value" mode it turns a delimited list of person
 * ids back into entries. Both modes return a JSON list of SuggestPersonModel, and any other Type
 * is rejected.
 */
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.Routing;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {

        [HttpPost]
        public async Task<JsonResult> SuggestEmailsWithRequesterAndSolverMark(Models.SuggestQueryModel model, CancellationToken cancellationToken)
        {
            // Database calls stop when either the caller's token or the request-aborted token is
            // cancelled.
            CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                List<Models.SuggestPersonModel> suggests = new List<Models.SuggestPersonModel>();
                // The fixed entries use ids -1 and -2. Database entries whose iPersonId is null
                // get 0 instead.
                Models.SuggestPersonModel requester = new Models.SuggestPersonModel(-1, Resources.Localization.MarkSolver, Resources.Localization.MessageWillBeSentToSolver, null, "", true, null, false);
                Models.SuggestPersonModel solver = new Models.SuggestPersonModel(-2, Resources.Localization.MarkRequester, Resources.Localization.MessageWillBeSentToRequester, null, "", true, null, false);

                if (!string.IsNullOrEmpty(model.Query))
                {
                    var recs = await Models.Database.tPerson.SuggestEmailsAsync(model.Query, PersonPrincipal.CurrentPersonId, cancellationSource.Token);
                    // Only the first 50 records are checked, and records without an email are
                    // skipped, so fewer than 50 entries may come back.
                    foreach (dynamic rec in recs.Take(50))
                    {
                        if (!string.IsNullOrEmpty(rec.sPersonEmail))
                        {
                            // Empty names and accounts become empty strings rather than null.
                            suggests.Add(new Models.SuggestPersonModel(rec.iPersonId == null ? 0 : rec.iPersonId, !string.IsNullOrEmpty(rec.sPerson) ? rec.sPerson : string.Empty, !string.IsNullOrEmpty(rec.sAccount) ? rec.sAccount : string.Empty, rec.PersonPortraitHash, rec.sPersonEmail));
                        }
                    }

                    // check static entries
                    string strippedQuery = StringLib.StripDiacritics(model.Query);

                    // The fixed entries are appended after the database results, and only when
                    // their NameWithEmail contains the query once both have diacritics stripped
                    // and case is ignored. For example, a query of "é" is compared as "e".
                    if (StringLib.StripDiacritics(requester.NameWithEmail).ContainsIgnoreCase(strippedQuery))
                    {
                        suggests.Add(requester);
                    }
                    if (StringLib.StripDiacritics(solver.NameWithEmail).ContainsIgnoreCase(strippedQuery))
                    {
                        suggests.Add(solver);
                    }
                }
                else //add static entries on empty query
                {
                    // With an empty query the fixed entries are returned without any database
                    // lookup.
                    suggests.Add(requester);
                    suggests.Add(solver);
                }
                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                List<Models.SuggestPersonModel> suggests = new List<Models.SuggestPersonModel>();
                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter is used; for example, "12,40" with ","
                    // yields "12" and "40". Int32.Parse throws on any piece that is not a number.
                    string[] query = model.Query.Split(model.Delimiter[0]);


                    foreach (string q in query)
                    {                                            
                        // Ids are looked up one after another, so the entries keep the input
                        // order.
                        dynamic recs = await Models.Database.tPerson.SuggestOneWithoutCustomAsync(Int32.Parse(q),  cancellationSource.Token);
                        {
                            if (recs != null && (!string.IsNullOrEmpty(recs.sPersonEmail) || !string.IsNullOrEmpty(recs.Email2)))
                            {
                                // The primary email is preferred and Email2 is the fallback.
                                // Records that are missing, or that have neither email, are left
                                // out.
                                suggests.Add(new Models.SuggestPersonModel(recs.PersonId, recs.sPerson, !string.IsNullOrEmpty(recs.sAccount) ? recs.sAccount : string.Empty, recs.PersonPortraitHash, !string.IsNullOrEmpty(recs.sPersonEmail) ? recs.sPersonEmail : recs.Email2));
                            }
                        }
                    }
                }

                return Json(suggests);
            }
            else
            {
                // The response message includes the rejected Type value.
                throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
            }
        }

    }
}
