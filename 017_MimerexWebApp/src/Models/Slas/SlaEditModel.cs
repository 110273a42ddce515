/*
 * Form model for creating or editing an SLA, built on tSla, plus small models for replacing SLAs
 * and listing an SLA's alert rules. Get returns a blank model for id 0; otherwise it loads the
 * row, keeps copies of the stored name and description in the Old fields, loads the SLA's custom
 * column values and flags SLAs used by many tickets. A missing row ends the request with NotFound.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Models.Slas
{
	public class SlaEditModel : tSla
	{
		const int ManyTicketsThreshold = 100;

		public override string sSla { get => base.sSla; set => base.sSla = value; }
		public bool slaReaction { get; set; }
		public bool slaDeadline { get; set; }
		public string sSlaOld { get; set; }
		public string mSlaDescOld { get; set; }

		public CustomColumns customCols { get; set; }
		public bool UsedByManyTickets { get; set; }

		public SlaEditModel ()
		{
			// A new SLA starts with the CustomColumns(true, ...) form; Get replaces it with the
			// id-based one for an existing row.
			customCols = new CustomColumns(true, "tSlaCust");
		}

		public static SlaEditModel Get(int slaId, ITicketRepository ticketRepository)
		{
			if (slaId == 0)
			{
				return new SlaEditModel();
			}
			else
			{
				using (var scope = ConnectionScope.Get())
				{
					// sSla and mSlaDesc are selected twice so that sSlaOld and mSlaDescOld keep
					// the stored values after the form changes sSla and mSlaDesc.
					var model = scope.Connection.QuerySingleOrDefault<SlaEditModel>($@"SELECT iSlaId
      ,sSla
      ,sSla as sSlaOld
      ,mSlaDesc
      ,mSlaDesc as mSlaDescOld
      ,nSlaDeadlineHours
      ,nSlaReactionHours
      ,sSlaContract
      ,mSlaNotes
      ,nSlaQuality
      ,liOpeningHoursId
      ,Pause
  FROM tSla
  WHERE iSlaId = @id", new { id = slaId }, scope.Transaction);
					if (model == null)
					{
						throw new CustomHttpException(System.Net.HttpStatusCode.NotFound);
					}
                    model.customCols = new CustomColumns(slaId, "tSlaCust");
					// The test is strict, so 100 tickets gives false and 101 gives true.
					model.UsedByManyTickets = ticketRepository.GetCountWithSla(slaId) > ManyTicketsThreshold;
					return model;
				}
			}
		}
	}
	
	public class ReplaceSlaModel
	{
		public string SlaIds { get; set; }
		public int ModelSlaId { get; set; }

		public ReplaceSlaModel() { }

		public ReplaceSlaModel(string slaIds)
		{
			SlaIds = slaIds;
		}
	}

	public class SlaAlertRulesModel
	{
		public SlaAlertRulesGrid Grid;
		public int SlaId { get; set; }
		/// <summary>
		/// Each read queries the SLA again by SlaId.
		/// </summary>
		public string SlaName { get => tSla.GetWithoutLoc(SlaId).sSla; }

		public SlaAlertRulesModel(int slaId)
		{
			Grid = new SlaAlertRulesGrid(slaId);
			SlaId = slaId;
		}
	}
}
