/*
 * Returns up to 20 person suggestions for an @-mention lookup as JSON, or an empty array when
 * mentions are disabled. Each suggestion becomes an object with a display name, emails, a search
 * string, an avatar HTML fragment and a link to the person's detail page.
 */
using System.Threading;

using Mimerex.API.Common;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;

using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Controllers.Common.Mention;
public class MentionController : Mimerex.WebApp.Infrastructure.Controller
{
    public MentionController()
        : base("teamManagement", AppIds.SD)
    {
    }

    [HttpGet]
    public async Task<JsonResult> Suggest(string query, CancellationToken cancellationToken)
    {
        if (DbProperty.Mentions_Disable)
            return Json(Array.Empty<object>());

        // Cancels the lookup when either the caller's token fires or the client aborts the
        // request.
        var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
        var suggests = await tPerson.SuggestAsync(query, cancellationToken: linked.Token);
        var response = suggests.Take(20).Select(suggest =>
        {
            // Suggestion members are cast one by one to the types the anonymous object needs.
            int id = (int)suggest.PersonId;
            string login = (string)suggest.DisplayLine1;
            string email = (string)suggest.PersonEmail;
            // The search text uses the first email, or the second one when the first is null or
            // empty.
            string search = !string.IsNullOrEmpty((string)suggest.PersonEmail) ? (string)suggest.PersonEmail : (string)suggest.PersonEmail2;
            string displayLine = !string.IsNullOrEmpty((string)suggest.DisplayLine2) ? (string)suggest.DisplayLine2 : string.Empty;
            bool portrait = !string.IsNullOrEmpty((string)suggest.PersonPortraitHash);

            PortraitModel portraitModel = new PortraitModel(login, portrait, id, PortraitModel.PortraitSizeEnum.Size32);
            return new
            {
                name = $"@{login}",
                id,
                login,
                displayLine,
                email,
                email2 = (string)suggest.PersonEmail2,
                search = new EmailModel(search, login).ToString(),
                avatar = portraitModel.GetHtml(),
                url = Url.DefaultAction("Detail", "Person", new { id })
            };
        });

        return Json(response);
    }
}
