/*
 * Reads and deletes processes, which are rows of the TicketType table. GetProcess loads the row
 * plus two display lists within one connection scope: the titles of its non-removed linked columns
 * and the names of its non-removed states in workflow order. When no row matches, it returns a
 * placeholder model instead of null. GetProcessName returns only the name, or null for an unknown
 * id. DeleteProcess removes the process and its dependent rows in one batch.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.Processes
{
    public class ProcessModel : TicketType
    {
        public string TicketType { get; set; }
        public List<string> TicketColumns { get; set; }
        public List<string> Workflow { get; set; }

        public static ProcessModel GetProcess(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var model = scope.Connection.Query<ProcessModel>(@"select * from TicketType where id = @Id;", new { Id = id }, transaction: scope.Transaction).SingleOrDefault();

                if (model != null)
                {
                    model.TicketColumns = scope.Connection.Query<string>(@"select col.sTitle from TicketTypeColumn as tt join tColumn as col on tt.ColumnId=col.iColumnId where tt.TicketTypeId=@Id and col.Removed is null order by col.sTitle;", new { Id = id}, transaction: scope.Transaction).ToList();
                    // Ordering by Order and then id keeps states that share an Order value in a
                    // stable sequence. The inner join drops states whose behavior id has no
                    // TicketStateBehavior row.
                    model.Workflow = scope.Connection.Query<string>(@"select ts.TicketState from TicketState ts join TicketStateBehavior tsb on ts.TicketStateBehaviorId = tsb.id where ts.TicketTypeId = @Id and Removed is null order by ts.[Order], ts.id;", new { Id = id }, transaction: scope.Transaction).ToList();
                }
                else
                {
                    // Pokud z nějakého důvodu nesedí záznam (například jiná verze databáze), vrací se nenalezený záznam
                    model = new ProcessModel();
                    // The placeholder keeps id 0 and gets empty lists, so callers never receive
                    // null lists.
                    model.TicketType = Resources.Localization.RecordDoesNotExist;
                    model.TicketColumns = new List<string>();
                    model.Workflow = new List<string>();
                }
               
                return model;
            }
        }

        public static string GetProcessName(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<string>(@"select TicketType from TicketType where id = @Id;", new { Id = id }, transaction: scope.Transaction).SingleOrDefault();
            }
        }

        public static void DeleteProcess(int id, bool useDefaultProcess = false)
        {
            using (var scope = ConnectionScope.Get())
            {
                // With the flag set, sections still pointing at this process are moved to
                // TicketTypeId 1 before the delete; without it they keep the old id.
                if (useDefaultProcess)
                {
                    scope.Connection.Query(@"update tHdSection set TicketTypeId=1 where TicketTypeId = @Id;", new { Id = id }, transaction: scope.Transaction);
                }
                // Transition form rows and state relations are found through
                // TicketState.TicketTypeId, so they must be deleted before the states are
                // detached. States are then soft-removed with a UTC timestamp and unlinked rather
                // than deleted, and the TicketType row goes last.
                scope.Connection.Query(@"delete from TicketTypeColumn where TicketTypeId = @Id;
delete from TicketStatusTransitionFormColumn where StatusId in (select id from TicketState where TicketTypeId = @Id);
delete from TicketStatusTransitionFormSection where StatusId in (select id from TicketState where TicketTypeId = @Id);
delete from TicketStatusTransitionFormTextBlock where StatusId in (select id from TicketState where TicketTypeId = @Id);
delete from TicketStateRelation where BeginTicketStateId in (select id from TicketState where TicketTypeId = @Id) or EndTicketStateId in (select id from TicketState where TicketTypeId = @Id);
update TicketState set Removed = getutcdate(), TicketTypeId = null where TicketTypeId = @Id;
delete from TicketType where id = @Id;", new { Id = id }, transaction: scope.Transaction);
            }
        }
    }
}
