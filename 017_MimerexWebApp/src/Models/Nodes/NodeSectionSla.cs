/*
 * Works out which default helpdesk section and SLA a set of nodes share, and whether a person may
 * change that SLA. The comma-separated node ids are parsed into integers first. One aggregate
 * query then runs on the current connection scope and its transaction. The section and SLA ids it
 * resolves are then loaded as records and returned together with the flags.
 */
namespace Mimerex.WebApp.Models.Nodes
{
    using Mimerex.WebApp.Infrastructure.Data;
    using Mimerex.WebApp.Models.Database;
    using Mimerex.WebApp.Infrastructure;
    using Dapper;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    public class NodeSectionSla
    {
        #region Methods

        public static NodeSectionSlaStruct GetSectionSLAFromObjects(string nodeIds, int personId)
        {
            int sectionId;
            int slaId;
            bool hasNodeSection;
            bool hasNodeSla;
            bool canChangeSla = false;

            List<int> ids = new List<int>();
            // Empty, null or non-numeric entries are skipped instead of failing. For example, "3,
            // x,,7" yields [3, 7], and a null string gives an empty list that still reaches the
            // query.
            foreach (string id in (nodeIds ?? string.Empty).Split(','))
            {
                if (int.TryParse(id.Trim(), out int parsedId))
                {
                    ids.Add(parsedId);
                }
            }

            using (ScopeInfo in_scope = ConnectionScope.Get())
            {
                // A setting counts as shared only when exactly one distinct non-null value exists
                // across the nodes, because COUNT(DISTINCT) ignores NULLs. Each id comes from a
                // non-empty value picked by TOP 1 without ordering, matched by name to a record
                // that is not removed, or is -1 when nothing matches.
                dynamic res = in_scope.Connection.Query(@"
                SELECT SectionId,
	                SlaId, 
	                CASE WHEN SectionSettingsCnt = 1 THEN 1 ELSE 0 END AS hasNodeSection,
	                CASE WHEN SlaSettingsCnt = 1 THEN 1 ELSE 0 END AS hasNodeSla
                FROM (SELECT
                    (select count(distinct DefaultIncidentService)
	                    from NodeCust
	                    where NodeId in @NodeIds) as SectionSettingsCnt,
                    (select count(distinct DefaultIncidentSla)
	                    from NodeCust
	                    where NodeId in @NodeIds) as SlaSettingsCnt,
	                isnull((select iHdSectionId
		                from tHdSection
		                where sHdSection =
			                (select top 1 DefaultIncidentService
				                from NodeCust
				                where NodeId in @NodeIds
                                    and isnull(DefaultIncidentService, '') != '') and dHdSectionRemoved is null), -1) SectionId,
	                isnull((select iSlaId
		                from tSla
		                where sSla =
			                (select top 1 DefaultIncidentSla
				                from NodeCust
				                where NodeId in @NodeIds
                                    and isnull(DefaultIncidentSla, '') != '') and dSlaRemoved is null), -1) SlaId 
                ) S", new { NodeIds = ids }, transaction:in_scope.Transaction).FirstOrDefault();

                // A missing result row is reported as HTTP 404 through CustomHttpException.
                if (res == null)
                {
                    throw new CustomHttpException(HttpStatusCode.NotFound);
                }

                hasNodeSection = res.hasNodeSection == 1;
                hasNodeSla = res.hasNodeSla == 1;
                sectionId = (int)res.SectionId;
                slaId = (int)res.SlaId;

                // The ticket-role check runs only when the nodes share one SLA and the section
                // resolved to a positive id; otherwise canChangeSla keeps its initial false.
                if (hasNodeSla && sectionId > 0)
                {
                    canChangeSla = tPerson.HaveTicketRole(personId, null, sectionId, tPerson.TicketRoles.SectionRequester);
                }


                // sectionFromDevice and slaFromDevice carry the raw ids, where -1 means
                // unresolved, and the same ids are passed to tHdSection.Get and tSla.Get.
                return new NodeSectionSlaStruct
                {
                    hasSection = hasNodeSection,
                    hasSla = hasNodeSla,
                    sectionFromDevice = sectionId,
                    slaFromDevice = slaId,
                    canChangeSla = canChangeSla,
                    section = tHdSection.Get(sectionId),
                    sla = tSla.Get(slaId)
                };
            }
        }

        #endregion
    }
}
