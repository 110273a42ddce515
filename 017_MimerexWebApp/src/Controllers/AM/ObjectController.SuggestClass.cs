/*
 * Serves a class picker by answering two request kinds with JSON id/name pairs. A "suggestion"
 * request searches classes by query text and returns at most 50 matches. A "value" request turns a
 * delimited list of ids back into pairs. In both, the class with id 0 can be shown under a label
 * the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using System.Threading;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models.Nodes;
using static Mimerex.WebApp.Models.Database.tblDict;

namespace Mimerex.WebApp.Controllers.AM
{
    [AccessAuthorize(Roles = "AnyAMRole", RequiredModules = AccessAuthorizeAttribute.ModulesCombination.AM)]
    public partial class ObjectController : Infrastructure.Controller
    {
        [HttpPost]
        [OverrideAuthorization]
        [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SDorAM)]
        public async Task<JsonResult> SuggestClassAsync(SuggestClassModel model, CancellationToken cancellationToken)
        {
            if (model.Type == "suggestion")
            {
                List<dynamic> allClasses = (await tblDict.GetAllClassesSuggestionAsync(model.Query, model.HideAllClasses, cancellationToken)).AsList<dynamic>();
                List<SuggestDictModel> suggests = new List<SuggestDictModel>();
                if (!string.IsNullOrEmpty(model.AllClassesLabel))
                {
                    // Only the first entry with Id 0 is renamed; a label of "All" shows as
                    // "<All>".
                    dynamic all = allClasses.Find(s => s.Id == 0);
                    if (all != null)
                    {
                        all.Name = $"<{model.AllClassesLabel}>";
                    }
                }

                // The 50-item cap is applied after relabelling and keeps the order the query
                // returned.
                foreach (var node in allClasses.Take(50))
                {
                    suggests.Add(new SuggestDictModel
                    {
                        Id = node.Id,
                        Name = node.Name
                    });
                }

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                // Only the first character of Delimiter splits the query, so "3,7" with "," gives
                // ids 3 and 7; a null Query leaves ids null, and the check below keeps it from
                // being iterated.
                var ids = model.Query?.Split(model.Delimiter[0]);
                List<SuggestDictModel> suggests = new List<SuggestDictModel>();

                if (!string.IsNullOrEmpty(model.Query))
                {
                    foreach (string id in ids)
                    {
                        // Each id is looked up with its own awaited call, in order; a non-numeric
                        // id makes int.Parse throw, and ids with no class are skipped.
                        var cls = await tblDict.GetSpecificClassSuggestionAsync(int.Parse(id), cancellationToken);
                        if (cls != null)
                        {
                            if (!string.IsNullOrEmpty(model.AllClassesLabel) && cls.Id == 0)
                            {
                                cls.Name = $"<{model.AllClassesLabel}>";
                            }
                            suggests.Add(new SuggestDictModel
                            {
                                Id = cls.Id,
                                Name = cls.Name
                            });
                        }
                    }
                }
                return Json(suggests);
            }
            else
            {
                // Any other Type ends the request with a 400 status.
                throw new CustomHttpException(System.Net.HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
            }
        }
    }
}
