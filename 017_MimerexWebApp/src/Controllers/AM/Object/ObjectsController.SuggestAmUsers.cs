/*
 * Serves user lookups for an autocomplete field. "suggestion" requests search by the typed text
 * and "value" requests turn a delimited list of ids back into the same result shape. Any other
 * type produces a 400 error. Both paths map rows into SuggestAmUserModel, with Name and
 * NameWithPath both taken from ObjectName, and honour a token that cancels when either the
 * caller's token or the HTTP request aborts.
 */
using System.Net;
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using static Mimerex.WebApp.Models.tblNode;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Controllers.AM.Object
{
    public partial class ObjectsController : Mimerex.WebApp.Infrastructure.Controller
    {
        public async Task<JsonResult> SuggestAmUsers(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            using CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                // Results are limited by node rights only when the current person lacks the global
                // asset-administrator role and node rights are in use.
                var onlyCurrentAssetsOnNodeRights = !PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true) && tPerson.UsingNodeRights();
                IEnumerable<dynamic> suggestions = await tblNode.GetAmUsersSuggestionWithTopAsync(model.Query, 20, linkedSource.Token, onlyCurrentAssetsOnNodeRights);
                List<SuggestAmUserModel> result = new List<SuggestAmUserModel>();
                // Take(50) caps the list returned to the client, whatever the data call yields.
                foreach (var suggestion in suggestions.Take(50))
                {
                    result.Add(new SuggestAmUserModel
                    {
                        Id = suggestion.Id,
                        Name = suggestion.ObjectName,
                        NameWithPath = suggestion.ObjectName,
                        Path = suggestion.Path,
                        UserName = suggestion.UserName,
                        PersonalNumber = suggestion.PersonalNumber,
                        Location = suggestion.Location
                    });
                }
                return Json(result);
            }
            else if (model.Type == "value")
            {
                return await SearchAmUserBySugestModelAsync(model, linkedSource.Token);
            }
            else
            {
                // The thrown exception carries the status code, so an unknown or null Type ends as
                // a Bad Request.
                throw new CustomHttpException(HttpStatusCode.BadRequest, String.Format("Unrecognized ticket type {0}", model.Type));
            }
        }


        private async Task<JsonResult> SearchAmUserBySugestModelAsync(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            var suggests = new List<SuggestAmUserModel>();
            if (!String.IsNullOrEmpty(model.Query))
            {
                // Only the first character of Delimiter is used, so an empty Delimiter throws
                // here. With "12,abc,0,7" and ",", only 12 and 7 are looked up, because
                // non-numeric and non-positive parts are skipped.
                string[] idsS = model.Query.Split(model.Delimiter[0]);
                foreach (var idS in idsS)
                {
                    int id;
                    if (int.TryParse(idS, out id) && id > 0)
                    {
                        // Each id is fetched in turn, awaiting one before the next, and ids with
                        // no match are left out.
                        var amUser = await tblNode.GetSpecificAmUserSuggestionAsync(id, cancellationToken, false);
                        if (amUser != null)
                        {
                            suggests.Add(new SuggestAmUserModel
                            {
                                Id = amUser.Id,
                                Name = amUser.ObjectName,
                                NameWithPath = amUser.ObjectName,
                                Path = amUser.Path,
                                UserName = amUser.UserName,
                                PersonalNumber = amUser.PersonalNumber,
                                Location = amUser.Location
                            });
                        }
                    }
                }
            }
            // An empty or null query returns an empty JSON array.
            return Json(suggests);
        }
    }
}
