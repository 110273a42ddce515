/*
 * Loads a read-only detail view of one SLA with three queries inside one connection scope: the SLA
 * row joined to its opening hours name, the names of sections holding rights to it, and its alert
 * rule receivers grouped with counts. If no SLA row matches, the result is a placeholder whose
 * name is a localized "record does not exist" text and whose lists are empty rather than null.
 * SlaSections runs its own, unfiltered query of section names for an SLA.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Resources;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.Slas
{
    public class SlaDetailsModel
    {
        public int iSlaId { get; set; }
        public string sSla { get; set; }
        public string mSlaDesc { get; set; }
        public string sOpeningHours { get; set; }
        public double? nSlaReactionHours { get; set; }
        public double? nSlaDeadlineHours { get; set; }
        public DateTime? dSlaRemoved { get; set; }
        public bool Pause { get; set; }

        public List<string> Sections { get; set; }
        public List<SlaRules> SlaRuleMembers { get; set; }

        public SlaDetailsModel() { }

        public static SlaDetailsModel Get(int slaId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The LEFT JOIN keeps an SLA that has no opening hours and leaves sOpeningHours
                // null; SingleOrDefault returns null when no row matches and throws if several do.
                var model = scope.Connection.Query<SlaDetailsModel>($@"SELECT iSlaId
,sSla
,mSlaDesc
,sOpeningHours
,nSlaReactionHours
,nSlaDeadlineHours
,dSlaRemoved
,[Pause]
  FROM tSla
  LEFT JOIN tOpeningHours ON liOpeningHoursId = iOpeningHoursId
  WHERE iSlaId = @id", new { id = slaId }, scope.Transaction).SingleOrDefault();

                if (model == null)
                {
                    // The lists are set to empty so callers can enumerate them without null
                    // checks.
                    var m = new SlaDetailsModel()
                    {
                        sSla = Localization.RecordDoesNotExist,
                        Sections = new List<string>(),
                        SlaRuleMembers = new List<SlaRules>()
                    };
                    return m;
                }
                // Removed sections are excluded, and a right tied to a removed person is dropped,
                // while a right with no person passes because the LEFT JOIN yields a null
                // dPersonRemoved; GROUP BY lists each section name once even if several rights
                // point to it.
                model.Sections = scope.Connection.Query<string>(@"
SELECT sHdSection
FROM tSlaRights sr
JOIN tHdSection s ON sr.liHdSectionId = s.iHdSectionId
LEFT JOIN tPerson p ON p.iPersonId = sr.liSlaRightsPersonId
WHERE sr.liSlaRightsSlaId = @id AND s.dHdSectionRemoved IS NULL AND p.dPersonRemoved IS NULL
GROUP BY s.sHdSection
ORDER BY s.sHdSection ASC", new { id = slaId }, scope.Transaction).ToList();
                // A rule whose liToRoleStringId is not 29 is named by its tString text and flagged
                // systemReceiver 1; otherwise it takes the receiver person's name, or the role
                // name when there is no person. Rows are then counted per name and flag, so two
                // receiver rows naming the same person give one entry with number 2. The inner
                // JOIN on tString drops rules with no matching string, and system receivers sort
                // first.
                model.SlaRuleMembers = scope.Connection.Query<SlaRules>(@"
SELECT name, count(name) as number, systemReceiver FROM
(
SELECT 
CASE WHEN liToRoleStringId <> 29 THEN mString ELSE ISNULL(tP.sPerson,tR.sRole) END as name, CASE WHEN liToRoleStringId <> 29 THEN 1 ELSE 0 END as systemReceiver
FROM tSlaAlertRule 
LEFT JOIN SlaAlertRuleReceiver SARR ON tSlaAlertRule.id = SARR.SlaAlertRuleId
LEFT JOIN tPerson tP ON SARR.PersonId = tP.iPersonId
LEFT JOIN tRole tR ON SARR.RoleId = iRoleId
JOIN tString ON liToRoleStringId = iStringId
WHERE liSlaId = @id 
) as tbl
GROUP BY name, systemReceiver
ORDER BY systemReceiver DESC, name ASC", new { id = slaId }, scope.Transaction).ToList();

                return model;
            }
        }
    }

    public class SlaRules
    {
        public string name { get; set; }
        public int number { get; set; }
        public bool systemReceiver { get; set; }
    }

    public class SlaSections
    {
        public List<string> Name { get; set; }

        /// <summary>
        /// Unlike the Sections query in SlaDetailsModel.Get, this one does not skip removed
        /// sections or removed persons.
        /// </summary>
        public static SlaSections Get(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                var m = new SlaSections();
                m.Name = scope.Connection.Query<string>(@"
SELECT sHdSection
FROM tSlaRights
JOIN tHdSection ON liHdSectionId = iHdSectionId
WHERE liSlaRightsSlaId = @SlaId
GROUP BY sHdSection
ORDER BY sHdSection ASC", new { SlaId = id }, scope.Transaction).ToList();
                return m;
            }
        }
    }
}
