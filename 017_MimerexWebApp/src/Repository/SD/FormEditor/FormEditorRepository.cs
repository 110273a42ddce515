/*
 * Dapper queries behind the form editor that decide which ticket columns a form can show and where
 * a column is used. They suggest columns for a ticket type, find the ticket types of given
 * sections that lack a column, and link a column to ticket types. They also check whether a column
 * is used by sections outside a given set, and load a column definition with its ordered value
 * list. GetProcessIdWithNoColumnAsync returns ticket type ids of the kind AddColumnToProcessAsync
 * takes, and every method runs on the transaction of its own ConnectionScope.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.API.Utils;
using Dapper;

namespace Mimerex.WebApp.Repository.SD.FormEditor
{
    public class FormEditorRepository : IFormEditorRepository
    {
        public async Task<IEnumerable<ColumnModel>> SuggestTicketTypeColumnsAsync(int typeId, string columns, CancellationToken cancellationToken)
        {

            using var scope = ConnectionScope.Get();

            // Normalizes a loose name list, e.g. "'Subject', [Status]," becomes ["Subject",
            // "Status"]; null or blank input gives an empty list, so Dapper's list expansion makes
            // the second query branch return no rows.
            var columnNames = (columns ?? string.Empty)
                .Split(',')
                .Select(c => c.Trim().Trim('\'', '"', '[', ']').Trim())
                .Where(c => c.Length > 0)
                .ToList();

            // The first branch returns columns linked to the ticket type as Type 3, minus the
            // listed excluded columns; the second returns the requested tHdTicket columns as Type
            // 1, exposing liHdTicketSlaId under the name SLAName.
            var controlQueryStr = @"
select 
    TTC.ColumnId as Id, 
    C.sTitle as Title, 
    C.nOrder as [Order], 
    3 as [Type],
    sTable as [TableName],
    sColumn as [ColumnName],
    C.bUseColumnValue as [UseColumnValue],
    C.Type as [DataType]
from TicketTypeColumn as TTC
join tColumn as C on C.iColumnId = TTC.ColumnId
where TTC.TicketTypeId = @typeId and C.Removed is null and 
C.sColumn not in ('InternalTarget', 'sHdTicketGroup', 'Impact', 'Urgency', 'iHdTicketSolverOrder')

union 

select
    iColumnId as Id,
    sTitle as Title,
    nOrder as [Order],
    1 as [Type],
    sTable as [TableName],
    CASE
        WHEN sColumn = 'liHdTicketSlaId' then 'SLAName'
        ELSE sColumn
    END as [ColumnName],
    bUseColumnValue as [UseColumnValue],
    Type as [DataType]
from tColumn
where sTable = 'tHdTicket' and sColumn in @columnNames";
            var columnsResult = await scope.Connection.QueryAsync<ColumnModel>(new CommandDefinition(controlQueryStr, new
            {
                typeId,
                columnNames
            }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));


            // UNION only merges identical rows, so a column found by both branches arrives twice
            // with different Type; DistinctBy keeps whichever row the database returned first,
            // then results sort by Order and Title.
            return columnsResult.DistinctBy(x => x.Id).OrderBy(x => x.Order).ThenBy(x => x.Title).ToList();
        }


        public async Task<IEnumerable<int>> GetProcessIdWithNoColumnAsync(int columnId, List<int> sectionIds, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            // Maps the given sections to their ticket types, once each, keeping only types that
            // have no TicketTypeColumn row for this column.
            var sql = @"SELECT DISTINCT S.TicketTypeId
FROM dbo.tHdSection S
WHERE S.iHdSectionId IN @sectionIds
  AND S.TicketTypeId NOT IN (
    SELECT TicketTypeId 
    FROM dbo.TicketTypeColumn 
    WHERE ColumnId = @columnId
  )";

            var result = await scope.Connection.QueryAsync<int>(new CommandDefinition(sql, new { sectionIds, columnId }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

            return result;



        }

        public async Task AddColumnToProcessAsync(int columnId, List<int> processes, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            // The NOT EXISTS guard keeps this idempotent: a ticket type already linked to the
            // column is skipped instead of getting a duplicate row.
            var sql = @"
INSERT INTO dbo.TicketTypeColumn (TicketTypeId, ColumnId)
SELECT @processId, @columnId
WHERE NOT EXISTS (
    SELECT 1
    FROM dbo.TicketTypeColumn TTC
    WHERE TTC.TicketTypeId = @processId
      AND TTC.ColumnId = @columnId
)";

            // Dapper runs the statement once per element of the sequence, so an empty processes
            // list executes nothing.
            await scope.Connection.ExecuteAsync(new CommandDefinition(sql, processes.Select(p => new { processId = p, columnId }), scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));
        }

        public async Task<bool> CanBeColumnEditedAsync(int columnId, string sectionsIds, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            // A column counts as editable only when no section outside sectionsIds uses it,
            // through its ticket type's columns or through NewTicketFormColumn. E.g. column 5 on
            // ticket type 2 with sections 10 and 11: "10" finds section 11 and gives false,
            // "10,11" gives true unless another section lists it in NewTicketFormColumn.
            var sql = @"
select TS.iHdSectionId as SectionId, TTC.TicketTypeId from TicketTypeColumn TTC 
join tHdSection TS on  TTC.TicketTypeId = TS.TicketTypeId
where TTC.ColumnId = @columnId and iHdSectionId not in @sectionsIds
union 
select SectionId, TS.TicketTypeId as TicketTypeId from NewTicketFormColumn NTFC 
join tHdSection TS on  NTFC.SectionId = TS.iHdSectionId
where ColumnId = @columnId and SectionId not in @sectionsIds";

            var result = await scope.Connection.QueryAsync(new CommandDefinition(sql, new { columnId, sectionsIds = sectionsIds.ToIntList(',') }, scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

            return !result.Any();
        }

        public async Task<CustomItemEditModel> GetFieldByIdAsync(int id, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            // Returns null when no column has this id.
            var model = await scope.Connection.QueryFirstOrDefaultAsync<CustomItemEditModel>(new CommandDefinition(@"select * from tColumn where iColumnId = @id", new
            {
                id
            }, transaction: scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

            return model;
        }

        public async Task<IEnumerable<NewFieldColumnValues>> GetColumnValuesByFieldIdAsync(int fieldId, CancellationToken cancellationToken)
        {
            using var scope = ConnectionScope.Get();

            // Returns the column's values in nOrder order, or an empty sequence when it has none.
            var model = await scope.Connection.QueryAsync<NewFieldColumnValues>(new CommandDefinition(@"select * from tColumnValue where liColumnId = @fieldId order by nOrder", new
            {
                fieldId
            }, transaction: scope.Transaction, flags: CommandFlags.Buffered, cancellationToken: cancellationToken));

            return model;
        }
    }
}
