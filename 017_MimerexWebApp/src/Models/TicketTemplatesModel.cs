/*
 * Backs the ticket template list, holding its grid and the name of the object the templates belong
 * to. Static methods remove and restore templates in batches, each batch inside one transaction.
 * Removal works in two stages: a template is first marked removed, and only a template already
 * marked removed is deleted together with its dependent rows.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.TicketTemplates;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class TicketTemplatesModel
    {
        IObjectService nodeService = new ObjectService();

        public TicketTemplatesGrid Grid;

        public string Object { get; set; }

        public bool AdvancedWorkflowsActivated { get { return ActivationHelper.IsSDAdvancedWorkflowActivated; } }

        public TicketTemplatesModel()
        {
            Grid = new TicketTemplatesGrid();
            Object = "";
        }
        /// <summary>
        /// Loads the grid for the object and the object's node name; the parameterless constructor
        /// leaves the name empty.
        /// </summary>
        public TicketTemplatesModel(int objectId)
        {
            Grid = new TicketTemplatesGrid(objectId);
            Object = nodeService.GetNodeName(objectId);
        }

        /// <summary>
        /// Returns false when at least one id was skipped because a section uses that template as
        /// its default; the other ids are still processed. Any exception rolls back every change in
        /// the batch and is rethrown.
        /// </summary>
        internal static bool Delete(List<int> ids)
        {
            bool returned = true;
            using (ScopeInfo si = ConnectionScope.Get())
            {
                si.BeginTransaction();
                try
                {
                    foreach (var id in ids)
                    {
                        int? sectionId = si.Connection.Query<int?>(@"
                            SELECT TOP 1 DefaultTicketTemplateId FROM tHdSection WHERE DefaultTicketTemplateId = @templateId", new { templateId = id }, si.Transaction).FirstOrDefault();
                        if (sectionId != null)
                        {
                            returned = false;
                            continue;
                        }

                        var templ = si.Connection.Get<TicketTemplate>(id, si.Transaction);
                        // A first call only stamps the removal time in UTC and the current person,
                        // so Restore can bring the template back.
                        if (templ.RemovedDate == null)
                        {
                            templ.RemovedDate = DateTime.UtcNow;
                            templ.RemovedByPersonId = PersonPrincipal.CurrentPersonId;
                            si.Connection.Update(templ, si.Transaction);
                        }
                        else
                        {
                            // Column values and documents that reference the template are deleted
                            // before the template row itself.
                            si.Connection.Query("delete from TicketTemplateColumnValue where TicketTemplateId = @id", new { id = id }, si.Transaction);
                            si.Connection.Query("delete from tDocument where TicketTemplateId = @id", new { id = id }, si.Transaction);
                            si.Connection.Delete(templ, si.Transaction);
                        }
                    }
                    si.CommitTransaction();
                }
                catch (Exception)
                {
                    si.RollbackTransaction();
                    throw;
                }
            }
            return returned;
        }

        /// <summary>
        /// Clears the removal stamp of each listed template; templates not marked removed are left
        /// unchanged, and a failure rolls back the whole list.
        /// </summary>
        internal static void Restore(List<int> idList)
        {
            using (ScopeInfo si = ConnectionScope.Get())
            {
                si.BeginTransaction();
                try
                {
                    foreach (var id in idList)
                    {
                        var templ = si.Connection.Get<TicketTemplate>(id, si.Transaction);
                        if (templ.RemovedDate != null)
                        {
                            templ.RemovedDate = null;
                            templ.RemovedByPersonId = null;
                            si.Connection.Update(templ, si.Transaction);
                        }
                    }
                    si.CommitTransaction();
                }
                catch (Exception)
                {
                    si.RollbackTransaction();
                    throw;
                }
            }
        }
    }
}
