/*
 * Reads and edits the layout of a section's new-ticket form through Dapper: the columns placed on
 * the form, the object classes linked to the section, the form's subsections and their localized
 * names. Each method opens its own ConnectionScope and runs its commands on that scope's
 * connection and transaction. Several queries join the ticket type's state that has the NewTicket
 * behavior. They use it to mark columns that state requires, and give each column a numeric Type:
 * 1 for fixed ticket columns, 2 for required, 3 for columns of the ticket type, 4 for any other.
 * Deletes keep the listed ids and remove the rest of the section's rows.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using static Mimerex.WebApp.Models.Database.tblDict;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Repository.SD
{
    public class NewTicketSectionFormRepository : INewTicketSectionFormRepository
    {
        public void DeleteFormFields(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Removes every form column row of the section; InsertColumn adds rows back one at
                // a time.
                scope.Connection.Query(@"delete from NewTicketFormColumn where SectionId = @sectionId", new { sectionId }, scope.Transaction);
            }
        }

        public void InsertColumn(int sectionId, int columnId, int order, int column, bool required)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Query(@"insert into NewTicketFormColumn(SectionId, ColumnId, [Order], [Column], Required) values (@sectionId, @columnId, @order, @column, @required)", new { sectionId, columnId, order, column, required }, scope.Transaction);
            }
        }

        public void DeleteNodeClassesNotInList(int sectionId, IEnumerable<int> objectClasses)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Together with InsertNodeClassesNotInList this makes the section's class set
                // match the list. For example, linked {5, 7} and list {7, 9}: this removes 5 and
                // the insert adds 9.
                scope.Connection.Query(@"delete from HdSectionNodeClass where HdSectionId = @sectionId and NodeClassId not in @objectClasses", new { sectionId, objectClasses }, scope.Transaction);
            }
        }

        public void InsertNodeClassesNotInList(int sectionId, IEnumerable<int> objectClasses)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The insert has no column list, so values map by position to HdSectionId then
                // NodeClassId. Only ids present in tblClass and not yet linked are added, so
                // repeating the call adds no duplicates.
                scope.Connection.Query(@"insert into HdSectionNodeClass select @sectionId as HdSectionId,intClassId as NodeClassId from tblClass where intClassId in @objectClasses and intClassId not in (select NodeClassId from HdSectionNodeClass where HdSectionId = @sectionId)", new { sectionId, objectClasses }, scope.Transaction);
            }
        }

        public IEnumerable<ColumnModel> GetTicketTypesColumns(int typeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The first branch takes the ticket type's own columns and marks them 2 when the
                // NewTicket state requires them, else 3. The second adds fixed ticket columns as
                // Type 1, including Objects only when ActivationHelper.IsAmActivated. Impact and
                // Urgency are excluded from the first branch and come from the second. If several
                // NewTicket states match, rows repeat; UNION drops only identical rows, and
                // DistinctBy keeps one row per column id.
                return scope.Connection.Query<ColumnModel>(@"
select 
	TTC.ColumnId as Id, 
	C.sTitle as Title, 
	C.nOrder as [Order], 
	case when TTC.ColumnId in (select ColumnId from TicketStateRequiredColumn where TicketStateId = TS.id) then 2 else 3 end as [Type],
    sTable as [TableName],
    sColumn as [ColumnName],
    C.bUseColumnValue as [UseColumnValue],
    C.Type as [DataType]
from TicketTypeColumn as TTC
join tColumn as C on C.iColumnId = TTC.ColumnId
join TicketState TS on TS.TicketTypeId = @typeId and TS.TicketStateBehaviorId = @behavior 
where TTC.TicketTypeId = @typeId and C.Removed is null and TS.Removed IS NULL and
C.sColumn not in ('InternalTarget', 'sHdTicketGroup', 'Impact', 'Urgency', 'iHdTicketSolverOrder')

union 

select
	iColumnId as Id,
	sTitle as Title,
	nOrder as [Order],
	CASE WHEN sColumn in ('RequestedForPersonId', 'sHdTicket', 'liHdTicketSlaId', '@Attachments', '@Description', 'Impact', 'Urgency', 'Objects') THEN 1 ELSE 3 END as [Type],
    sTable as [TableName],
    sColumn as [ColumnName],
    bUseColumnValue as [UseColumnValue],
    Type as [DataType]
from tColumn
where sTable = 'tHdTicket' and sColumn in ('sHdTicket', 'liHdTicketSlaId', '@Attachments', '@Description', 'Impact', 'Urgency' " + (ActivationHelper.IsAmActivated ? ", 'Objects'" : string.Empty) + ")", new {typeId, behavior = TicketStateBehavior.BehaviorId.NewTicket }, scope.Transaction)
    .DistinctBy(x => x.Id)
    .OrderBy(x => x.Order)
    .ThenBy(x => x.Title)
    .ToList();
            }
        }

        public IEnumerable<ColumnModel> GetShownColumns(int sectionId, int typeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Because TicketState is inner joined, a type with no active NewTicket state
                // yields no shown columns. The CASE checks conditions in order, so a column that
                // the state requires is Type 2 even when it is also a fixed column. IsNameShown is
                // 1 only for sHdTicket.
                return scope.Connection.Query<ColumnModel>(@"
select
    T.ColumnId as Id,
    C.sTitle as Title,
    T.[Order],
    C.sTable as TableName,
    C.sColumn as ColumnName,
	C.bUseColumnValue as UseColumnValue, 
	C.Type as DataType, 
    T.[Required] as [Required],
    T.[Column] as [Column],
    C.Multiline,
	case WHEN sColumn = 'sHdTicket' THEN 1 else 0 end as [IsNameShown],
	case
	     WHEN T.ColumnId in (select ColumnId from TicketStateRequiredColumn where TicketStateId = TS.id) then 2 
         WHEN sColumn = '@Attachments'or sColumn = 'liHdTicketSlaId' or sColumn = 'sHdTicket' or sColumn = '@Description' or sColumn = 'RequestedForPersonId' or sColumn = 'Impact' or sColumn = 'Urgency' or sColumn = 'Objects' THEN 1
		 WHEN T.ColumnId in (select ColumnId from TicketTypeColumn where TicketTypeId = @typeId) THEN 3 ELSE 4 END as [Type]
from NewTicketFormColumn T
join tColumn C on T.ColumnId = C.iColumnId
join TicketState TS on TS.TicketTypeId =  @typeId and TS.TicketStateBehaviorId = @behaviour and TS.Removed IS NULL
where T.SectionId = @sectionId and C.Removed is null
", new { sectionId, typeId, behaviour = TicketStateBehavior.BehaviorId.NewTicket }, scope.Transaction)
    .DistinctBy(x => x.Id)
    .OrderBy(x => x.Order)
    .ThenBy(x => x.Title)
    .ToList();
            }
        }

        public IEnumerable<ColumnModel> GetRequiredColumnsNotInEditor(int sectionId, int typeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Lists the columns the NewTicket state requires that the section's form lacks, as
                // Type 2 with Order 1000 + nOrder (nOrder 5 gives 1005). The subquery is compared
                // with =, so it expects at most one active NewTicket state for the type; SQL
                // Server raises an error when it returns more.
                return scope.Connection.Query<ColumnModel>(@"

SELECT 
	iColumnId as Id, 
	sTitle as Title,
	1000 + nOrder as [Order],
	sTable as TableName,
    sColumn as ColumnName,
    0 as [Required],
	0 [IsNameShown],
	2  as [Type],
    0 as [Column]
FROM tColumn
    INNER JOIN TicketStateRequiredColumn Req ON Req.ColumnId=tColumn.iColumnId
WHERE   Req.TicketStateId=(
            SELECT id FROM TicketState 
            WHERE TicketTypeId=@typeId AND TicketStateBehaviorId=@behaviour AND Removed IS NULL
        ) and ColumnId not in (select ColumnId from NewTicketFormColumn where SectionId = @sectionId)
", new { sectionId, typeId, behaviour = TicketStateBehavior.BehaviorId.NewTicket }, scope.Transaction).OrderBy(x => x.Order).ThenBy(x => x.Title);
            }
        }

        public IEnumerable<SuggestDictModel> GetObjectClasses(int sectionId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Left joins keep every linked class even without a dictionary name or template
                // node. IconId is the smallest icon among template nodes of the class, with one
                // class id excluded, and Icon is always null.
                return scope.Connection.Query<SuggestDictModel>(@"select NodeClassId as [Id], txtText as [Name], null as [Icon], t.IconId as [IconId] 
from HdSectionNodeClass SNC 
left join tblDict D on SNC.NodeClassId = D.lintClassId
left join 
(	select o.lintClassId, min(o.lintIconId) IconId
	from tblNode o
		where o.IsTemplate = 1 and o.lintClassId != 3
		group by o.lintClassId) t on t.lintClassId = SNC.NodeClassId
 where HdSectionId = @sectionId", new { sectionId }, scope.Transaction);
            }
        }

        public IEnumerable<ColumnModel> GetDefaultFormColumns()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Gives the fixed starting layout: RequestedForPersonId at Order 0, sHdTicket at
                // 1, @Description at 2 and @Attachments at 3. Each of these is Type 1 with ColSpan
                // 2.
                return scope.Connection.Query<ColumnModel>(@"
select 
    iColumnId as Id,
    sTitle as Title,
    case 
		when sColumn = 'RequestedForPersonId' then 0 
		when sColumn = 'sHdTicket' then 1 
		when sColumn = '@Description' then 2 else 3 end as [Order],
    1 [Type],
	1 as [IsNameShown],
    sTable as [TableName],
    sColumn as [ColumnName],
    2 as [ColSpan]
from tColumn
where sTable = 'tHdTicket' and sColumn in ('RequestedForPersonId','sHdTicket','@Attachments', '@Description')", new {}, scope.Transaction)
    .DistinctBy(x => x.Id)
    .OrderBy(x => x.Order)
    .ThenBy(x => x.Title);
            }
        }

        public ColumnModel GetNameColumn()
        {
            using (var scope = ConnectionScope.Get())
            {
                // Returns null when no tColumn row has sColumn sHdTicket.
                return scope.Connection.QueryFirstOrDefault<ColumnModel>(@"
SELECT  T.iColumnId as Id,
    T.sTitle as Title,
    1 as [Order],
    T.sTable as TableName,
    T.sColumn as ColumnName, 
	0  as [IsNameShown],
	1 as [Type] from tColumn T where sColumn = 'sHdTicket'
", new { }, scope.Transaction);
            }
        }

        public bool HaveNodeClassesDiferrences(IEnumerable<int> sectionsId)
        {
            // One section or none cannot differ from itself, so the query is skipped; a null list
            // still goes on to the query.
            if (sectionsId != null && sectionsId.Count() <= 1)
                return false;

            // Returns a row when some class in the chosen sections is not linked to every one
            // of them. For example, sections 1 and 2 with classes {5} and {5, 7} give class 7, so
            // a difference is found.
            string query = @"select TOP 1 1 from HdSectionNodeClass where NodeClassId not in (

SELECT NodeClassId FROM HdSectionNodeClass 
WHERE HdSectionId in @sectionsId 
GROUP BY NodeClassId HAVING COUNT(DISTINCT HdSectionId) = (SELECT COUNT(*) FROM tHdSection WHERE iHdSectionId in @sectionsId))

and HdSectionId in @sectionsId";

            using (var scope = ConnectionScope.Get())
            {
                var result = scope.Connection.Query<int>(query, new { sectionsId }, scope.Transaction);
                // TOP 1 caps the result at one row, so a count of 1 means some difference was
                // found.
                return result.Count() == 1;
            }
        }

        public string GetTicketNameTemplate(IEnumerable<int> sectionsId)
        {
            string query = @"select distinct TicketNameTemplate from tHdSection where iHdSectionId in @sectionsId";

            using (var scope = ConnectionScope.Get())
            {
                var result = scope.Connection.Query<string>(query, new { sectionsId }, scope.Transaction);
                // The template is returned only when all given sections share a single value; for
                // example "A" and "A" give "A", while "A" and "B" give an empty string. If every
                // template is NULL, the one distinct value is null and null is returned.
                return result.Count() == 1 ? result.FirstOrDefault() : string.Empty;
            }
        }

        public void InsertSection(NewTicketFormSection section)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The key that Dapper.Contrib returns is not used.
                scope.Connection.Insert(section, scope.Transaction);
            }
        }

        public void UpdateSection(NewTicketFormSection section)
        {
			using (var scope = ConnectionScope.Get())
			{
                // Flags the localization only when the stored Name differs from the new one, for
                // example "Contact" to "Contacts". It must run before the Update below, because
                // afterwards the names match and no row would be flagged.
                scope.Connection.Execute(@"
                    UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'NewTicketFormSection' AND sAttribute = 'Name' AND iRecordId = 
                    (SELECT TOP 1 id FROM NewTicketFormSection WHERE SectionId = @SectionId AND id = @id and Name != @Name));",
                    new
                    {
                        SectionId = section.SectionId,
                        id = section.id,
                        Name = section.Name,
                    }
                    , scope.Transaction);
                scope.Connection.Update(section, scope.Transaction);
			}
		}

        public IEnumerable<NewTicketFormSection> GetFormSections(int sectionId, int localeId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Section rows come from the localized view for one locale, sorted by Order.
                return scope.Connection.Query<NewTicketFormSection>(
                    "select * from vNewTicketFormSectionLoc where SectionId = @sectionId and LocaleId = @localeId Order by [Order]",
                    new { sectionId, localeId}, scope.Transaction);
            }
        }

        public void DeleteFormSections(int sectionId, IEnumerable<int> sectionsToPersevere)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The localization rows are found through the NewTicketFormSection ids, so that
                // delete must come before the section delete in the same batch. Otherwise the
                // subquery would find no ids and the localization rows would remain.
                scope.Connection.Execute(@"
delete tLocalization WHERE sTable = 'NewTicketFormSection' AND sAttribute = 'Name' AND iRecordId in (SELECT id FROM NewTicketFormSection WHERE SectionId = @sectionId AND id not in @sectionsToPersevere)
delete NewTicketFormSection where SectionId = @sectionId and id not in @sectionsToPersevere", new { sectionsToPersevere, sectionId }, scope.Transaction);
            }
        }
	}
}
