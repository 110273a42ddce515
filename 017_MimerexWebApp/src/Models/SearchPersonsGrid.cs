/*
 * Builds the person search grid. Its expression travels as in the company grid: it is set by a
 * constructor or read from additionalData, echoed in OnInitialSelect, and bound as @Expression.
 * The nested select response queries the person search function. Unless the current person is a
 * contacts reader or manager, it narrows the results to people related to them through shared
 * sections, SLA access, or requester roles. That narrowing needs two temp tables.
 * WrapQueryWithTempTable prepends them after the base wrapping of both the row query and the
 * possible-values query, so their creation always precedes the final SELECT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;

using Mimerex.API;
using Mimerex.API.Utils;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Persons;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models
{
    public class SearchPersonsGrid : PersonsGrid
    {
        public const string PROFILE_NAME = "WebApp\\SearchPersonsGrid";
        public override bool CountTotalItems => true;
        public string Expression { get; set; }
        public SearchPersonsGrid() : base(ViewMode.mSearch, PROFILE_NAME) {
        }

        public SearchPersonsGrid(string expression) : base(ViewMode.mSearch, PROFILE_NAME) {
            this.Expression = expression;
        }

        public SearchPersonsGrid(Dictionary<string, string> additionalData) : base(additionalData, ViewMode.mSearch, PROFILE_NAME) {
            this.Expression = additionalData.ContainsKey("expression") ? additionalData["expression"] : "";
        }

        public override void OnInitialSelect(SelectCallbackResponse response) {
            response.AdditionalParameters["expression"] = this.Expression;
        }
        public override bool EmptyInitialSelect() {
            return true;
        }
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model) {
            if (model == null) {
                return new SearchPersonsSelectResponse(this);
            }
            return new SearchPersonsSelectResponse(model, this);
        }

        public class SearchPersonsSelectResponse : SelectCallbackResponse
        {
            /// <summary>
            /// Lazy, so the role lookup runs at most once per response even though FormatQuery and
            /// WrapQueryWithTempTable both consult it. The two must agree so that the
            /// #sectionSolvers join appears only when the temp tables are created.
            /// </summary>
            private readonly Lazy<bool> UserCanReadContacts = new Lazy<bool>(() => 
                PersonPrincipal.CurrentPerson.IsContactsReader() || PersonPrincipal.CurrentPerson.IsContactManager());
            
            public SearchPersonsSelectResponse(SearchPersonsGrid grid) : base(grid) {
            }
            public SearchPersonsSelectResponse(CallbackModel model, SearchPersonsGrid grid) : base(model, grid) {
            }
            protected override void FormatQuery() {
                // The LEFT JOINs keep search hits without a person row at first. The WHERE tests
                // on p columns then drop those hits, because NULL fails both tests. The
                // #sectionSolvers join is added only for restricted users.
                this._query =
$@"
SELECT p.*, a.sAccount 
    {SelectCustomColumns()}
FROM dbo.ftPersonSearchExtended(@Expression, NULL, 0, NULL) AS pse
    LEFT JOIN tPerson AS p ON p.iPersonId = pse.PersonId
    LEFT JOIN tPersonCust AS CPERSON ON CPERSON.liPersonId = p.iPersonId
    LEFT JOIN tAccount AS a ON a.iAccountId = p.liAccountId
    {(!UserCanReadContacts.Value ? "LEFT JOIN (SELECT DISTINCT PersonId FROM #sectionSolvers) as s ON s.PersonId = p.iPersonId" : "")}
WHERE p.bPersonAccountDisabled = 0
    AND p.sPerson IS NOT NULL
";
                if (!UserCanReadContacts.Value) {
                    // For restricted users, a person is kept only if one relation holds. The
                    // person belongs to the current person's non-removed account, or appears in
                    // #sectionSolvers. Other routes are appearing in #slaPersons, or holding a
                    // requester role for which the current person is an irregular operator.
                    this._query += 
$@"
    AND (
        -- uživatel ze stejné organizace
        (p.liAccountId = 
            (
                SELECT tp.liAccountId
                FROM tPerson AS tp
                INNER JOIN tAccount AS ta on ta.iAccountId = tp.liAccountId and ta.dRemoved IS NULL
                WHERE tp.iPersonId = {PersonPrincipal.CurrentPersonId}
            )
        )
        -- uživatel ze stejného řešitelského týmu - hlavní řešitel (operátor)
        OR s.PersonId IS NOT NULL
        -- uživatel má SLA do služby, kde je přihlášený člen řešitelského týmu
        OR EXISTS(
            SELECT *
            FROM #slaPersons AS sp
            WHERE sp.PersonId = p.iPersonId
        )
        -- uživatel je členem skupiny žadatelů, pro které má uživatel nastavenou roli Zapisovatel požadavků (Mimořádný operátor)
        OR EXISTS(
            SELECT *
            FROM vHdSectionIrregularOperator AS iop
            INNER JOIN tRolePerson AS rp ON rp.liRolePersonRoleId = iop.RequesterRoleId AND rp.liRolePersonPersonId = p.iPersonId
            WHERE iop.PersonId = {PersonPrincipal.CurrentPersonId}
        )
    )
";

                }
                // Bound as a parameter; the cast relies on _grid being the SearchPersonsGrid given
                // to the constructor.
                this._whereParameters.Add("Expression", ((SearchPersonsGrid)_grid).Expression, DbType.String);
            }
            protected override void WrapQuery() {
                base.WrapQuery();
                WrapQueryWithTempTable();
            }
            protected override void WrapQueryForPossibleValues() {
                base.WrapQueryForPossibleValues();
                WrapQueryWithTempTable();
            }
            /// <summary>
            /// For contacts readers or managers, nothing is prepended, matching FormatQuery, which
            /// then omits the join. Otherwise #sectionSolvers receives every person who shares a
            /// section with the current person in the same role table: operator with operator,
            /// solver with solver, manager with manager. UNION drops duplicate pairs, and the
            /// current person is included too. #slaPersons then receives the distinct people with
            /// SLA access to any of those sections.
            /// </summary>
            private void WrapQueryWithTempTable() {
                if (this.UserCanReadContacts.Value) {
                    return;
                }
                string query = 
$@"
CREATE TABLE #sectionSolvers (SectionId int, PersonId int)
CREATE TABLE #slaPersons (PersonId int INDEX IDX_PersonId CLUSTERED)

INSERT INTO #sectionSolvers (SectionId, PersonId)
    SELECT r2.HdSectionId, r2.PersonId
    FROM HdSectionOperator AS r1
    INNER JOIN HdSectionOperator AS r2 ON r2.HdSectionId = r1.HdSectionId
    WHERE r1.PersonId = {PersonPrincipal.CurrentPersonId}

    UNION

    SELECT r2.HdSectionId, r2.PersonId
    FROM HdSectionSolver AS r1
    INNER JOIN HdSectionSolver AS r2 ON r2.HdSectionId = r1.HdSectionId
    WHERE r1.PersonId = {PersonPrincipal.CurrentPersonId}

    UNION

    SELECT r2.HdSectionId, r2.PersonId
    FROM HdSectionManager AS r1
    INNER JOIN HdSectionManager AS r2 ON r2.HdSectionId = r1.HdSectionId
    WHERE r1.PersonId = {PersonPrincipal.CurrentPersonId}

INSERT INTO #slaPersons (PersonId)
    SELECT DISTINCT sla.liSlaAccessPersonId
    FROM vSlaAccess AS sla
    INNER JOIN #sectionSolvers AS s ON s.SectionId = sla.liSlaAccessHdSectionId
";
                // The temp-table script goes in front of the wrapped query, so the tables exist
                // and are filled when the final SELECT references them.
                this._query = query + this._query;
            }
        }
    }
}
