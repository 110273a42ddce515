/*
 * Builds the grid query that lists tickets related to one ticket, with each row's relation id and
 * localized relation name. FormatQuery builds the inner select from base helpers, a left join to a
 * two-way relation subquery and an inner join to a temp table. WrapQuery and
 * WrapQueryForPossibleValues both wrap the final SQL with that temp table's setup.
 */
using System;
using System.Data;
using System.Linq;
using Mimerex.API.Utils.SqlBuilder;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.Grid.Callbacks
{
	public class OptimizedTicketRelationsSelectCallback : OptimizedTicketsSelectResponse
	{
		public OptimizedTicketRelationsSelectCallback(WebGrid grid) : base(grid)
		{		
		}

		public OptimizedTicketRelationsSelectCallback(CallbackModel model, WebGrid grid) : base(model, grid)
		{
		}

		protected override bool RightsTempTableEnabled => false;

		protected override void FormatQuery()
		{
			// The cast throws InvalidCastException unless the grid is a TicketRelationsGrid.
			int ticketId = ((Models.Ticket.TicketRelationsGrid)_grid).TicketId;

			AddTables();
			AddTicketRelations(ticketId, "NULL", "0");
			AddColumnExpressions();
			AddCustomColumns(_innerSelect);
			SetWhere();
			SetWhereParameters();
			var cp = PersonPrincipal.CurrentPerson; 
			_whereParameters.Add("iHdTicketId", ticketId, DbType.Int32);
			_whereParameters.Add("iLoginPersonId", cp.iPersonId, DbType.Int32);
		}

		protected override void AddTables()
		{
			// query specific tables
			base.AddTables();
			// The union lists each relation from this ticket's side: when it is the begin ticket,
			// the row names the end ticket with the begin-side label, and the reverse when it is
			// the end ticket.
			string innerRelQuery = @"
(
    select tr.id TrId, tr.EndHdTicketId TrTicketId, trt.LocalizedBeginName RelationName
    from vTicketRelation tr
        join vTicketRelationTypeLoc trt on trt.id = tr.TicketRelationTypeId and trt.RelationTypeLocaleId = @iLocaleId
    where tr.BeginHdTicketId = @iHdTicketId
    union
    select tr.id TrId, tr.BeginHdTicketId, trt.LocalizedEndName
    from vTicketRelation tr
        join vTicketRelationTypeLoc trt on trt.id = tr.TicketRelationTypeId and trt.RelationTypeLocaleId = @iLocaleId
    where tr.EndHdTicketId = @iHdTicketId
)";
			// The left join keeps tickets with no matching relation row, while the inner join with
			// #t keeps only ticket ids returned by ftRelations.
			_innerSelect
			.LeftJoin(innerRelQuery, "tr", "tr.[TrTicketId] = HDT.[iHdTicketId]", ["TrId", "RelationName"])
			.InnerJoin("#t", "tmpRel", "tmpRel.[id] = HDT.[iHdTicketId]");
		}

		protected override void SetWhere()
		{
			if (!_grid.ShowRemoved)
				_innerSelect.Where("HDT.[dHdTicketRemoved] IS NULL");
		}

		protected override void WrapQuery()
		{
			var selectQuery = new SelectBuilder();
			AddColumns(selectQuery);
			SetOrderBy(selectQuery);
			AddQueryHints(selectQuery);

			var result = selectQuery.Build();
			if (!result.IsSuccess)
				throw new Exception($"Errors in SELECT query:\n{result.ToString()}");

			_query = result.Value;

			WrapQueryWithTempTable();
		}

		protected override void WrapQueryForPossibleValues()
		{
			base.WrapQueryForPossibleValues();
			WrapQueryWithTempTable();
		}

		private void WrapQueryWithTempTable()
		{
			// #t exists only within this batch, so it is created and filled before the wrapped
			// select and dropped after it.
			_query = $@"
create table #t (id int)
insert #t SELECT DISTINCT iHdTicketId FROM ftRelations(@iHdTicketId, @curPersonId, 1)

{_query}

drop table #t
";
		}
	}

}
