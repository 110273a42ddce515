/*
 * Serves person suggestions as JSON in one of two modes, chosen by the request type. "suggestion"
 * runs a free-text search, keeps the first 50 hits and can filter them by SLA. "value" turns a
 * delimited list of person ids into entries. Both modes build the same model, using the primary
 * email and falling back to the secondary one when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Mimerex.API;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Controllers.Common
{
	public partial class PersonController : Mimerex.WebApp.Infrastructure.Controller
	{
		public async Task<JsonResult> SuggestPersonsFromSameOrganization(SuggestQueryModel model, int? personId, int? accountId, CancellationToken cancellationToken, string? sectionIds = null, bool respectSLA = false)
		{
			// Links the caller's token with request abortion, so the lookups stop when the client
			// disconnects.
			var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, HttpContext.RequestAborted);
			if (model.Type == "suggestion")
			{
				var result = await tPerson.SuggestAsync(
						model.Query == null ? "" : model.Query,
						accountId,
						false,
						personId.HasValue ? personId.Value : 0,
						cancellationSource.Token,
						true);
				var suggests = new List<SuggestPersonModel>();
				foreach (var person in result.Take(50))
					suggests.Add(new SuggestPersonModel(
						person.PersonId,
						person.DisplayLine1,
						!string.IsNullOrEmpty(person.DisplayLine2) ? person.DisplayLine2 : string.Empty,
						person.PersonPortraitHash,
						!string.IsNullOrEmpty(person.PersonEmail) ? person.PersonEmail : person.PersonEmail2));

				// Filtering by SLA happens only after the 50-item cut, so fewer than 50 results
				// may come back.
				if (respectSLA && sectionIds != null)
				{
					// Comma-separated ids are parsed and deduplicated, so "3,7,3" becomes [3,7]; a
					// non-numeric entry makes int.Parse throw.
					var sections = sectionIds.Split(',').Select(int.Parse).Distinct().ToList();
					// Each pass removes persons lacking an SLA for that section, so the survivors
					// hold one for every listed section.
					foreach (int sectionId in sections)
						suggests.RemoveAll(m => !tPerson.HasAnySla(m.Id, sectionId));
				}

				return Json(suggests);
			}
			else if (model.Type == "value")
			{
				var suggests = new List<SuggestPersonModel>();
				if (!string.IsNullOrEmpty(model.Query))
				{
					// Only the first character of Delimiter splits the query, and each piece must
					// parse as an int.
					var queries = model.Query.Split(model.Delimiter[0]);
					foreach (var query in queries)
					{
						var person = await tPerson.SuggestOneAsync(int.Parse(query), cancellationSource.Token);
						// Ids with no matching person are skipped without error.
						if (person != null)
							suggests.Add(new SuggestPersonModel(
								person.PersonId,
								person.DisplayLine1,
								!string.IsNullOrEmpty(person.DisplayLine2) ? person.DisplayLine2 : string.Empty,
								person.PersonPortraitHash,
								!string.IsNullOrEmpty(person.PersonEmail) ? person.PersonEmail : person.PersonEmail2));
					}
				}
				return Json(suggests);
			}

			// Any type other than the two handled ones ends here with an empty message.
			throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
		}
	}
}
