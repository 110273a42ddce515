/*
 * Links database columns to a process and removes such links. Create inserts one TicketTypeColumn
 * row pairing a process with a column. DeleteColumns takes a comma-separated list of
 * TicketTypeColumn ids and, inside one connection scope and its transaction, first clears the
 * template column values and template nodes that depend on those columns for templates of the
 * process's sections, then deletes the link rows themselves. The link rows go last because the two
 * earlier statements find their columns through them.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.Processes
{
    public class EditTicketColumnModel
    {
        public int id { get; set; }
        public int ProcessId { get; set; }
        public int TicketColumnId { get; set; }
        public string ProcessName { get; set; }

        public static void Create(EditTicketColumnModel model)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Query<EditProcessModel>(@"insert into TicketTypeColumn (TicketTypeId, ColumnId) values (@TicketTypeId, @ColumnId);", new { TicketTypeId = model.ProcessId, ColumnId = model.TicketColumnId }, transaction: scope.Transaction);
            }
        }

        public static void DeleteColumns(int processId, string ids)
        {
            var c = ids.ToIntList(',');

            // An empty id list returns before a scope is opened, so no statement runs.
            if (c.Count == 0)
            {
                return;
            }

            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Query(@"delete ttcv
                    from TicketTemplateColumnValue ttcv
                    inner join TicketTemplate tt on tt.id = ttcv.TicketTemplateId
                    inner join tHdSection s on s.iHdSectionId = tt.HdSectionId
                    where s.TicketTypeId = @processId 
                        and ttcv.ColumnId in (select ColumnId from TicketTypeColumn where id in @columnIds)", 
                    new
                    {
                        processId,
                        columnIds = c
                    }, transaction: scope.Transaction);

                // Template nodes are removed only when one of the ids links the process to the
                // column whose sTable is tHdTicket and whose sColumn is Objects.
                scope.Connection.Query(@"delete ttn
                    from TicketTemplateNode ttn
                    inner join TicketTemplate tt on tt.id = ttn.TicketTemplateId
                    inner join tHdSection s on s.iHdSectionId = tt.HdSectionId
	                inner join tColumn c on c.sTable = 'tHdTicket' and c.sColumn = 'Objects'
                    where s.TicketTypeId = @processId 
                        and c.iColumnId in (select ColumnId from TicketTypeColumn where id in @columnIds)", 
                    new
                    {
                        processId,
                        columnIds = c
                    }, transaction: scope.Transaction);

                scope.Connection.Query<EditProcessModel>(@"delete from TicketTypeColumn where id in @columnIds", new { columnIds = c }, transaction: scope.Transaction);
            }
        }
    }
}
