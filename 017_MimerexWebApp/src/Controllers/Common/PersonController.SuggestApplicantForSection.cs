/*
 * Serves a person-suggestion endpoint that returns a JSON list of SuggestPersonModel, chosen by
 * the request's Type: either searching section candidates from typed text, or turning
 * already-chosen person ids back into display entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.API;

namespace Mimerex.WebApp.Controllers.Common
{
	public partial class PersonController : Infrastructure.Controller
	{
		#region Tasks

		#region Get

		public async Task<JsonResult> SuggestApplicantForSection(SuggestQueryModel model, Int32 sectionId, Int32? personId, Int32? slaId, CancellationToken cancellationToken)
		{
			// The linked source cancels the lookups when either the caller's token fires or the
			// client aborts the request.
			CancellationTokenSource cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.HttpContext.RequestAborted);

			if (model.Type == "suggestion")
			{
				// A missing query becomes an empty string, and a missing personId or slaId becomes
				// 0, before the search.
				var suggest_list = await tPerson.SuggestApplicantForSectionAsync(
					model.Query == null ? "" : model.Query,
					sectionId,
					personId.HasValue ? personId.Value : 0,
					slaId.HasValue ? slaId.Value : 0,
					cancellationSource.Token
				);

				var suggests = new List<SuggestPersonModel>();
				// Only the first 50 matches are returned; an empty second display line becomes
				// empty text, and PersonEmail2 is used when PersonEmail is empty.
				foreach (dynamic suggest in suggest_list.Take(50))
				{
					suggests.Add(new SuggestPersonModel(
						suggest.PersonId,
						suggest.DisplayLine1,
						(String.IsNullOrEmpty(suggest.DisplayLine2) ? String.Empty : suggest.DisplayLine2),
						suggest.PersonPortraitHash,
						String.IsNullOrEmpty(suggest.PersonEmail) ? suggest.PersonEmail2 : suggest.PersonEmail
					));
				}

				return Json(suggests);
			}
			else if (model.Type == "value")
			{
				var suggests = new List<SuggestPersonModel>();
				if (!String.IsNullOrEmpty(model.Query))
				{
					// Splits on the first Delimiter character only; each piece goes through
					// Int32.Parse, so a non-numeric or empty piece throws, while ids with no match
					// are skipped and the rest keep their order.
					var person_ids = model.Query.Split(model.Delimiter[0], StringSplitOptions.None);
					foreach (var person_id in person_ids)
					{
						dynamic suggest = await tPerson.SuggestOneAsync(Int32.Parse(person_id), cancellationSource.Token);
						if (suggest != null)
						{
							suggests.Add(new SuggestPersonModel(
								suggest.PersonId,
								suggest.DisplayLine1,
								(String.IsNullOrEmpty(suggest.DisplayLine2) ? String.Empty : suggest.DisplayLine2),
								suggest.PersonPortraitHash,
								String.IsNullOrEmpty(suggest.PersonEmail) ? suggest.PersonEmail2 : suggest.PersonEmail
							));
						}
					}

				}

				return Json(suggests);
			}
			else
				throw new CustomHttpException(HttpStatusCode.InternalServerError, "");
		}

		#endregion Get

		#endregion Tasks
	}
}
