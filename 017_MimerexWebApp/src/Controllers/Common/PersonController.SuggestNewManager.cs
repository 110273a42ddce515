/*
 * Answers a person-picker for choosing a new manager, returning JSON suggestions in one of two
 * modes chosen by model.Type. In "suggestion" mode it searches candidates by free text. In "value"
 * mode it resolves already-chosen ids back into display entries.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using Microsoft.SemanticKernel;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController: Infrastructure.Controller
    {
        public async Task<JsonResult> SuggestNewManager(SuggestQueryModel model, int id, int managerId, CancellationToken cancellationToken)
        {
            // Lookups stop when either the caller's token or the client's disconnect fires.
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
            
            if (model.Type == "suggestion") {
                // The person being edited and the current manager are passed so the search can
                // take both into account.
                var items = await EditPersonModel.GetNewManagerComboBoxItemsAsync(id, managerId, model.Query, cancellationSource.Token);
                var suggests = new List<SuggestPersonModel>();
                foreach (var item in items)
                { 
                    // The email falls back to PersonEmail2 when PersonEmail is null or empty, and
                    // a missing second display line becomes an empty string.
                    suggests.Add(new SuggestPersonModel(item.PersonId, item.DisplayLine1, string.IsNullOrEmpty(item.DisplayLine2) ? string.Empty : item.DisplayLine2, item.PersonPortraitHash, string.IsNullOrEmpty(item.PersonEmail) ? item.PersonEmail2 : item.PersonEmail)); 
                }
                return Json(suggests);
            } else if (model.Type == "value") {
                var suggests = new List<SuggestPersonModel>();
                if (string.IsNullOrEmpty(model.Query) == false) {
                    // Query holds ids joined by the first delimiter character; for example "4,7"
                    // with "," looks up 4 and then 7, keeping their order.
                    var splitted = model.Query.Split(model.Delimiter[0]);
                    foreach (var value in splitted) {
                        var item = await tPerson.SuggestOneAsync(int.Parse(value), cancellationSource.Token);
                        // Ids with no matching person are skipped.
                        if (item != null) { 
                            suggests.Add(new SuggestPersonModel(item.PersonId, item.DisplayLine1, string.IsNullOrEmpty(item.DisplayLine2) ? string.Empty : item.DisplayLine2, item.PersonPortraitHash, string.IsNullOrEmpty(item.PersonEmail) ? item.PersonEmail2 : item.PersonEmail)); 
                        }
                    }
                }
                return Json(suggests);
            } else {
                // Any other Type is answered with BadRequest.
                throw new CustomHttpException(HttpStatusCode.BadRequest, $"Unrecognized ticket type {model.Type}");
            }
        }
    }
}
