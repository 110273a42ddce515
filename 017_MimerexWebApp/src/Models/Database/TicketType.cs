/*
 * Maps dbo.TicketType rows and reads which tColumn definitions belong to a ticket type. Each
 * instance method passes the row's id to a static counterpart. That static method opens a scope
 * from ConnectionScope.Get() and runs its query on the scope's connection and transaction. Only
 * HaveColumn can cache its answer, for five minutes through CacheUtil; the other queries go to the
 * database on every call. GetTicketTypeBySectionId works the other way round, finding the type
 * that owns a section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;


namespace Mimerex.WebApp.Models.Database
{
    [Table("dbo.TicketType")]
    public class TicketType
	{
		public virtual double? BackResolveDeadlineHours { get; set; }

		public virtual int? CustomField1 { get; set; }

		public virtual string Description { get; set; }

		[Key]
		public virtual int id { get; set; }

		public virtual string _TicketType { get; set; }

		public virtual int TicketTypeBehaviorId { get; set; }

		public virtual int TicketTypeNodeHealthImpactId { get; set; }


		/// <summary>
		/// The cached version should be used very carefully, because after adding and removing the column in the section creator, the old value remains cached for 5 min, so no change is applied and all the sections are set to the initial state
		/// </summary>
		public bool HaveColumn(string tableName, string columnName, bool cachedValue = false)
		{
			if (cachedValue)
			{
				// The key holds column, table and id, so each ticket type and column pair gets its
				// own entry; for example id 7, table tHdTicket and column sHdTicket give
				// HaveColumn_sHdTicket_in_tHdTicket_for_7.
				string CACHE_ITEM_NAME = $"HaveColumn_{columnName}_in_{tableName}_for_{id}";
				return CacheUtil.GetOrCreateCachedItem<bool>(CACHE_ITEM_NAME, () => HaveColumn(id, tableName, columnName), TimeSpan.FromMinutes(5));
			}

			return HaveColumn(id, tableName, columnName);
		}


		public IEnumerable<tColumn> Columns()
		{
			return Columns(id);
		}

		public IEnumerable<tColumn> AllColumns(int sectionId)
		{
			return AllColumns(id, sectionId);
		}

		public IEnumerable<tColumn> RequiredColumns(TicketStateBehavior.BehaviorId behaviorId)
		{
			return RequiredColumns(id, behaviorId);
		}

		public static bool HaveColumn(int id, string tableName, string columnName)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				int lr = s.Connection.Query<int>(@"
SELECT id 
FROM TicketTypeColumn TTC
    INNER JOIN tColumn C ON TTC.ColumnId = C.iColumnId
WHERE TicketTypeId=@typeId AND sTable=@table AND sColumn=@column",
					new { typeId = id, table = tableName, column = columnName }, s.Transaction).FirstOrDefault();


				// FirstOrDefault gives 0 when no TicketTypeColumn row matches, so any nonzero id
				// found means the column is assigned to this type.
				return lr != 0;
			}
		}

		public static IEnumerable<tColumn> Columns(int id)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				// The UNION adds tHdTicket.liHdTicketSlaId to every type's list even when it is
				// not assigned, and removes the duplicate when it is; rows sort by table, then
				// nOrder. Dapper buffers results by default, so the list is filled before the
				// scope is disposed.
				IEnumerable<tColumn> lr = s.Connection.Query<tColumn>(@"
SELECT C.* FROM tColumn C
	JOIN TicketTypeColumn ON TicketTypeColumn.ColumnId = C.iColumnId
WHERE TicketTypeId=@typeId
UNION
SELECT C.* FROM tColumn C
WHERE C.sTable ='tHdTicket' AND 
	( 
		C.sColumn IN ('liHdTicketSlaId')
	)
ORDER BY sTable, nOrder", new { typeId = id }, s.Transaction);

				return lr;
			}
		}

		public static IEnumerable<tColumn> AllColumns(int typeId, int sectionId)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				// Four fixed tHdTicket columns are always unioned in beside the assigned ones. The
				// left join adds form layout for the given section only. Because the WHERE tests
				// CL, only columns with a vColumnLoc row for the current person's locale whose
				// Removed is null survive. The locale is read from PersonPrincipal.CurrentPerson,
				// so results depend on who calls.
				IEnumerable<tColumn> lr = s.Connection.Query<tColumn>(@"
Select D.*, N.*, CL.LocalizedTitle, CL.LocalizedDescription from 
    (SELECT C.* FROM tColumn C
	    JOIN TicketTypeColumn ON TicketTypeColumn.ColumnId = C.iColumnId
     WHERE TicketTypeId=@typeId
     UNION
     SELECT C.* FROM tColumn C
     WHERE C.sTable ='tHdTicket' AND 
	( 
		C.sColumn IN ('sHdTicket','@Description','@Attachments','liHdTicketSlaId')
	)
    ) D 
    left join NewTicketFormColumn N on D.iColumnId = N.ColumnId and N.SectionId = @sectionId
    LEFT JOIN vColumnLoc CL ON CL.iColumnId = D.iColumnId
WHERE CL.Removed IS NULL AND CL.ColumnLocaleId = @localeId
Order by [Order]", new { typeId = typeId, sectionId = sectionId, localeId = PersonPrincipal.CurrentPerson.LocaleId() }, s.Transaction);

				return lr;
			}
		}

		public static IEnumerable<tColumn> RequiredColumns(int id, TicketStateBehavior.BehaviorId behaviorId)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				// Only transition form columns flagged Required = 1 count. The subquery must find
				// at most one non-removed TicketState for the type and behavior: SQL Server raises
				// an error if it returns several, and finding none yields no rows. The behavior
				// enum is passed as its int value.
				IEnumerable<tColumn> lr = s.Connection.Query<tColumn>(@"
SELECT tColumn.* 
FROM tColumn
    INNER JOIN TicketStatusTransitionFormColumn Req ON Req.ColumnId=tColumn.iColumnId and Req.[Required] = 1
WHERE   Req.StatusId=(
            SELECT id FROM TicketState 
            WHERE TicketTypeId=@type AND TicketStateBehaviorId=@behavior AND Removed IS NULL
        )
ORDER BY sTable, nOrder", new { type = id, behavior = (int)behaviorId }, s.Transaction);

				return lr;
			}
		}

		public static TicketType GetTicketTypeBySectionId(int sectionId)
		{
			using (ScopeInfo s = ConnectionScope.Get())
			{
				// FirstOrDefault returns null when no tHdSection has this id.
				TicketType lr = s.Connection.Query<TicketType>(@"
SELECT tt.* from tHdSection hs 
JOIN TicketType tt ON hs.TicketTypeId = tt.id
WHERE hs.iHdSectionId = @sectionId", new { sectionId = sectionId }, s.Transaction).FirstOrDefault();

				return lr;
			}
		}
	}
}
