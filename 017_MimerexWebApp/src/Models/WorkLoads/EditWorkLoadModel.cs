/*
 * Loads, lists and saves work-load periods of a person from the tWorkLoad table. It adds
 * date-picker models for the start and end to the table's own fields. An end date is stored one
 * day after the last working day. Get therefore subtracts a day when filling EndingDay. Execute
 * hands the model to the API layer, which updates an existing row or adds a new one.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Microsoft.AspNetCore.Routing.Constraints;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Web;

namespace Mimerex.WebApp.Models.WorkLoads
{
	public class EditWorkLoadModel : tWorkLoad
	{
		public CustomDateTimeModel StartingDay { get; set; }
		public CustomDateTimeModel EndingDay { get; set; }

		public EditWorkLoadModel()
		{
		}

		public EditWorkLoadModel(int id, int personId)
		{
			iWorkLoadId = id;
			liPersonId = personId;
			// A new work load starts today, converted to UTC, and has no end.
			StartingDay = new CustomDateTimeModel(System.DateTime.Today.ToUniversalTime());
			EndingDay = new CustomDateTimeModel(null);
		}

		public static EditWorkLoadModel Get(int id)
		{
			// For an id of zero or less this blank model is returned as is, with StartingDay and
			// EndingDay left null.
			EditWorkLoadModel workLoad = new EditWorkLoadModel();

			if (id > 0)
			{
				using (var scope = ConnectionScope.Get())
				{
					// SingleOrDefault gives null when the id is not found, which is reported below.
					workLoad = scope.Connection.Query<EditWorkLoadModel>($@"select * from  tWorkLoad where iWorkLoadId = @id", new { id }, transaction: scope.Transaction).SingleOrDefault();
				}

				// An unknown positive id is reported as HTTP 404 instead of returning null.
				if (workLoad == null)
					throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);

				workLoad.StartingDay = new CustomDateTimeModel(workLoad.dStart);
				// The stored end is exclusive: a stored end one day after the last working day is
				// shown as that last day. A null end stays null.
				workLoad.EndingDay = new CustomDateTimeModel(workLoad.dEnd == null ? null : workLoad.dEnd.Value.AddDays(-1));
			}

			return workLoad;
		}

		public static IEnumerable<AllUserWorkLoadsModel> GetAllWorkLoads(int personId)
		{
			var list = new List<AllUserWorkLoadsModel>();
			using (var scope = ConnectionScope.Get())
			{
				list = scope.Connection.Query<AllUserWorkLoadsModel>($@"select iWorkLoadId, dStart, dEnd from tWorkLoad where liPersonId = @personId", new { personId }, transaction: scope.Transaction).ToList();
			}
			return list;
		}

		public static void Execute(EditWorkLoadModel model)
		{
			// A positive id means the row already exists; otherwise a new row is added.
			if (model.iWorkLoadId > 0)
			{
				API.SD.WorkLoad.Update(model);
				return;
			}
			API.SD.WorkLoad.Add(model);
		}
	}

	public class AllUserWorkLoadsModel
	{
		public System.DateTime dStart { get; set; }
		public System.DateTime? dEnd { get; set; }
		public int iWorkLoadId { get; set; }
	}
}
