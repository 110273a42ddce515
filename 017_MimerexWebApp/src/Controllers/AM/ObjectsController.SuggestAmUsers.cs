/*
 * Returns JSON lists of AM users in one of two modes, chosen by the model's Type. In "suggestion"
 * mode it runs a text search through tblNode and maps up to 50 hits. In "value" mode it reads the
 * query as a delimited list of ids and resolves each one. Both modes use the same restriction
 * flag, built from the current person's roles and the node-rights setting, and the same linked
 * cancellation token.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.WebApp.Models.tblNode;

namespace Mimerex.WebApp.Controllers.AM
{
    public partial class ObjectsController : Infrastructure.Controller
    {
        public async Task<JsonResult> SuggestAmUsers(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            // Cancels the lookups when either the caller's token fires or the client aborts the
            // request; this token is passed to both modes.
            CancellationTokenSource combinedCancelationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                // True only when the person lacks the global asset-administrator role and node
                // rights are in use; the lookup receives this flag to restrict its results.
                bool onlyCurrentAssetsOnNodeRights = (!PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true)
                                                     && tPerson.UsingNodeRights());

                // Asks the search for the top 20 matches for the query text.
                var linkedSuggests = await tblNode.GetAmUsersSuggestionWithTopAsync(model.Query, 20, combinedCancelationToken.Token, onlyCurrentAssetsOnNodeRights);

                var result = new List<SuggestAmUserModel>();
                // Caps the mapped list at 50 entries; Name and NameWithPath both carry ObjectName.
                foreach (var i in linkedSuggests.Take(50))
                {
                    result.Add(new SuggestAmUserModel()
                    {
                        Id = i.Id,
                        Name = i.ObjectName,
                        NameWithPath = i.ObjectName,
                        Path = i.Path,
                        UserName = i.UserName,
                        PersonalNumber = i.PersonalNumber,
                        Location = i.Location
                    });
                }
                return Json(result);
            }
            else if (model.Type == "value")
            {
                return await SearchAmUserBySugestModelAsync(model, combinedCancelationToken.Token);
            }
            else
            {
                // Any other Type, including null, ends in an HTTP 400 error.
                throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
            }
        }

        /// <summary>
        /// Resolves an explicit id list: Query "12,abc,-3,7" with Delimiter "," looks up 12 and
        /// then 7, while "abc" and "-3" are skipped.
        /// </summary>
        private async Task<JsonResult> SearchAmUserBySugestModelAsync(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            var suggests = new List<SuggestAmUserModel>();
            // A null or empty query returns an empty JSON array.
            if (!string.IsNullOrEmpty(model.Query))
            {
                bool onlyCurrentAssetsOnNodeRights = (!PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true)
                                                     && tPerson.UsingNodeRights());

                // Only the first character of Delimiter is used as the separator.
                var ids = model.Query.Split(model.Delimiter[0]);

                foreach (var idS in ids)
                {
                    if (int.TryParse(idS, out int id) && id > 0)
                    {
                        // Ids are looked up one at a time in query order, so a repeated id is
                        // looked up and added again.
                        var result = await tblNode.GetSpecificAmUserSuggestionAsync(id, cancellationToken, onlyCurrentAssetsOnNodeRights);
                        // Null results are dropped, so the output can be shorter than the id list.
                        if (result != null)
                        {
                            suggests.Add(new SuggestAmUserModel()
                            {
                                Id = result.Id,
                                Name = result.ObjectName,
                                NameWithPath = result.ObjectName,
                                Path = result.Path,
                                UserName = result.UserName,
                                PersonalNumber = result.PersonalNumber,
                                Location = result.Location
                            });
                        }
                    }
                }
            }
            return Json(suggests);
        }
    }
}
