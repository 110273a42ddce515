/*
 * Produces two check reports from the database. One lists the sections that have a client id set
 * for one mail connection type, each with a link to edit it. The other lists the sections where
 * people have SLA access but no operator assigned through their roles. Each method opens its own
 * ConnectionScope, runs one Dapper query and reshapes the rows in memory into result objects for
 * display.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.CheckSettings;
using Mimerex.WebApp.Repository.CheckSettings.Interfaces;
using Dapper;

namespace Mimerex.WebApp.Repository.CheckSettings;

public class CheckSettingsRepository : ICheckSettingsRepository
{
    /// <summary>
    /// Returns one entry per active section whose mail server connection type is 5 and whose
    /// EwsClientId is set, sorted by section name. An empty list comes back when none match.
    /// </summary>
    public async Task<List<SectionLoadingMessagesTestResult>> GetSectionLoadingMessagesAsync(CancellationToken cancellationToken = default)
    {
        using var scope = ConnectionScope.Get();

        string otpSql = @"SELECT
    s.iHdSectionId AS SectionId,
    s.sHdSection AS SectionName,
    s.EwsClientId AS ApplicationClientID
FROM tHdSection s
WHERE
    s.MailServerConnectionTypeId = @mailServerConnectionTypeId
    AND s.EwsClientId IS NOT NULL
    AND s.dHdSectionRemoved IS NULL
ORDER BY s.sHdSection";
        // The connection type is fixed at 5 and passed as a parameter. The cancellation token goes
        // through CommandDefinition, so cancelling stops the query itself.
        var list = (await scope.Connection.QueryAsync<SectionLoadingMessagesQueryResult>(
            new CommandDefinition(otpSql, new { mailServerConnectionTypeId = 5 },
                cancellationToken: cancellationToken))).ToList();

        // Grouping by SectionId keeps the first row of each id. SectionName becomes an HTML anchor
        // that opens the Section Edit action for that id in a new tab, with the name HTML-encoded
        // before it is placed in the link text.
        var groupedResults = list.GroupBy(p => p.SectionId)
            .Select(g => new SectionLoadingMessagesTestResult
            {
                SectionName = $"<a href='{UrlHelper.DefaultAction("Edit", "Section")}/{g.Key}' target='_blank'>{System.Net.WebUtility.HtmlEncode(g.First().SectionName)}</a>",
                ApplicationClientID = g.First().ApplicationClientID
            })
            .ToList();

        return groupedResults;
    }
    /// <summary>
    /// Finds people who have SLA access to a section but for whom no active operator is mapped
    /// through any of their roles. Results are grouped per section name.
    /// </summary>
    public async Task<List<SectionCoverageTestResult>> GetSectionCoverageAsync(CancellationToken cancellationToken = default)
    {
        using var scope = ConnectionScope.Get();
        // The temp table holds the sections in scope. A section counts only if it is not removed
        // and not a folder, is not the home page or a direct child of it, has no operator entry
        // for the everyone role, and has a ticket state with behavior id 1 and no solver group
        // role. The HAVING clause keeps a person and section pair only when every joined operator
        // row yielded no active person. PersonName falls back to "ID: 42" style text when sPerson
        // is null.
        string otpSql = @"
declare @HomePageSectionId int = (SELECT top 1 HPsec.iHdSectionId from tHdSection HPsec WHERE HPsec.HomePage = 1)
declare @EveryOneRoleId int = (SELECT iRoleId FROM tRole WHERE bRoleEveryone = 1)

if object_id('tempdb..#TempHdSection') is not null drop table #TempHdSection
CREATE TABLE #TempHdSection (
    iHdSectionId INT PRIMARY KEY,
    sHdSection NVARCHAR(300),
    TicketTypeId INT
)

INSERT INTO #TempHdSection (iHdSectionId, sHdSection, TicketTypeId)
SELECT DISTINCT
    S.iHdSectionId,
    S.sHdSection,
    S.TicketTypeId
FROM tHdSection S
JOIN TicketState ts ON ts.TicketTypeId = S.TicketTypeId AND ts.TicketStateBehaviorId = 1
WHERE 
    iHdSectionId NOT IN (
        SELECT DISTINCT SO.HdSectionId
        FROM HdSectionOperator SO 
        WHERE SO.RequesterRoleId = @EveryOneRoleId
    )
    AND S.dHdSectionRemoved IS NULL 
    AND S.bHdSectionFolder = 0 
    AND S.HomePage != 1 
    AND (S.liHdSectionParentHdSectionId != @HomePageSectionId OR S.liHdSectionParentHdSectionId IS NULL)
    AND ts.SolverGroupRoleId IS NULL

SELECT  
    ISNULL(p.sPerson, 'ID: ' + CAST(p.iPersonId AS VARCHAR)) AS PersonName,
    s.sHdSection AS SectionName,
    s.iHdSectionId AS SectionId
FROM (
    SELECT
        rpr.liRolePersonPersonId,
        sa.liSlaAccessHdSectionId
    FROM tRolePerson rpr
    JOIN vSlaAccess sa ON sa.liSlaAccessPersonId = rpr.liRolePersonPersonId
    JOIN #TempHdSection sec ON sec.iHdSectionId = sa.liSlaAccessHdSectionId
    LEFT JOIN HdSectionOperator op ON op.HdSectionId = sa.liSlaAccessHdSectionId AND op.RequesterRoleId = rpr.liRolePersonRoleId
    LEFT JOIN tPerson per ON per.iPersonId = op.PersonId AND per.dPersonRemoved IS NULL
    GROUP BY rpr.liRolePersonPersonId, sa.liSlaAccessHdSectionId
    HAVING MAX(ISNULL(per.iPersonId, 0)) = 0 
) t
JOIN tPerson p ON p.iPersonId = t.liRolePersonPersonId
JOIN #TempHdSection s ON s.iHdSectionId = t.liSlaAccessHdSectionId
WHERE p.dPersonRemoved IS NULL
ORDER BY PersonName";
        // The command timeout is raised to 300 seconds for this query.
        var list = (await scope.Connection.QueryAsync<SectionCoverageQueryResult>(
            new CommandDefinition(otpSql, commandTimeout: 300, cancellationToken: cancellationToken))).ToList();

        // Group results by section and concatenate persons
        var groupedResults = list.GroupBy(p => p.SectionName, p => p.PersonName, (key, g) => new SectionCoverageTestResult()
        {
            SectionName = key,
            Persons = string.Join(", ", g.Take(10)) + (g.Count() > 10 ? " ..." : ""),
            Count = g.Count()
        })
            .ToList();

        // Rows arrive sorted by PersonName, and grouping keeps that order. For a section with 12
        // people, Persons holds the first 10 names joined by ", " plus " ...", and Count is 12.
        return groupedResults;
    }
}
