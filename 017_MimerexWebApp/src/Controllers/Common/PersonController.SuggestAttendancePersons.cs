/*
 * Serves person suggestions for a combo box as JSON, choosing one of two modes by the request
 * type. A "suggestion" request searches by query text and returns people with working hours, then
 * a group-header row, then people from the attendance combo-box list. A "value" request turns a
 * delimited list of person ids back into entries. Any other type ends in a bad-request error.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Resources;
using HtmlAgilityPack;
using Markdig;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.ChatCompletion;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using static System.Net.WebRequestMethods;

namespace Mimerex.WebApp.Controllers.Common
{
    public partial class PersonController : Infrastructure.Controller
    {
        #region Methods

        [AjaxChallange]
        public async Task<JsonResult> SuggestAttendancePersons(SuggestQueryModel model, CancellationToken cancellationToken)
        {
            // Linking the tokens means that either a cancelled caller token or a dropped client
            // connection stops the database calls below.
            CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

            if (model.Type == "suggestion")
            {
                var suggestDataWorkingHours = await AttendanceModel.GetUsersWithWorkingHours(cancellationSource.Token, model.Query);
                var suggestData = await AttendanceModel.GetAttendanceComboBoxItemsAsync(cancellationSource.Token, model.Query);

                List<SuggestPersonModel> suggests = [];
                // Rows come back as dynamic objects, so their member names are only resolved at
                // run time. A null or empty account becomes an empty string.
                foreach (dynamic suggest in suggestDataWorkingHours)
                {
                    suggests.Add(new SuggestPersonModel(suggest.iPersonId, suggest.sPerson, (!string.IsNullOrEmpty(suggest.sAccount) ? suggest.sAccount : string.Empty), suggest.PersonPortraitHash, suggest.sPersonEmalil));
                }

                // Id 0 with RowType GroupName marks a header between the two groups, not a person.
                // It is added even when either list is empty.
                suggests.Add(new SuggestPersonModel(0, Resources.Localization.UsersWithoutWorkingHours, String.Empty, String.Empty, String.Empty, false, null, false) {  RowType = SuggestionRowType.GroupName });
                foreach (dynamic suggest in suggestData)
                {
                    suggests.Add(new SuggestPersonModel(suggest.iPersonId, suggest.sPerson, (!string.IsNullOrEmpty(suggest.sAccount) ? suggest.sAccount : string.Empty), suggest.PersonPortraitHash, suggest.sPersonEmalil));
                }

                return Json(suggests);
            }
            else if (model.Type == "value")
            {
                List<SuggestPersonModel> suggests = [];

                if (!string.IsNullOrEmpty(model.Query))
                {
                    // Only the first character of Delimiter splits the query. For example, "3,17"
                    // with delimiter "," looks up ids 3 and 17. int.Parse throws on any part that
                    // is not a whole number.
                    var separator = model.Delimiter[0];
                    var personsIds = model.Query.Split(separator);
                    foreach (var personId in personsIds)
                    {
                        // Ids with no matching person are skipped, so the result can be shorter
                        // than the id list.
                        var person = await Models.Database.tPerson.SuggestOneWithoutCustomAsync(int.Parse(personId), cancellationSource.Token);
                        if (person != null)
                            suggests.Add(new SuggestPersonModel(person.PersonId, person.sPerson, (!string.IsNullOrEmpty(person.sAccount) ? person.sAccount : String.Empty), person.PersonPortraitHash, person.sPersonEmail));
                    }
                }

                return Json(suggests);
            }
            else throw new CustomHttpException(HttpStatusCode.BadRequest, string.Format("Unrecognized ticket type {0}", model.Type));
        }

        #endregion
    }
}
