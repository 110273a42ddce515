/*
 * Lists the related-ticket rules of one ticket state: each row shows a rule's ticket template,
 * relation name and SQL condition, with a checkbox for selection. The state id comes either from
 * the int constructor, which also enables highlighting and loads saved state, or from a callback
 * dictionary under the key stateId. OnInitialSelect writes the id back under that same key, and
 * the select response binds it as @StateId in its query. The initial layout is read from the
 * current person's stored profile value and falls back to a localized default.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using Dapper;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Models.Processes
{
    public class RelatedTicketRulesGrid : WebGrid
    {
        public const string PROFILE_NAME = @"Admin\RelatedTicketRulesGrid";

        public enum ColumnIds
        {
            Name,
            RelationType,
            SqlCondition,

            cCheckBoxSelect,
        };

        public int StateId { get; private set; }
        public RelatedTicketRulesGrid(int stateId) : base(PROFILE_NAME)
        {
            StateId = stateId;
            AllowHighlight = true;

            DeclareColumns();
            LoadState();
        }

        public RelatedTicketRulesGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            // A missing stateId key or text that is not an integer gives 0; for example "12"
            // yields 12 and "abc" yields 0.
            StateId = additionalData.ContainsKey("stateId") && int.TryParse(additionalData["stateId"], out var s) ? s : 0;
            DeclareColumns();
        }
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            string profileValue = null;
            // The query runs on the scope's connection inside its transaction. FirstOrDefault
            // yields null when the person has no stored value under this layout name.
            using (var profileConnectionScope = ConnectionScope.Get())
            {
                const string stmt = "SELECT StringValue FROM ProfileValue LEFT JOIN tPerson ON iPersonId = PersonId WHERE PersonId = @id and ValueName = 'Software\\ALC\\Service Desk\\Layout\\Admin\\RelatedTicketRulesGrid'";

                profileValue = profileConnectionScope.Connection.Query<string>(stmt, new { id = PersonPrincipal.CurrentPersonId }, profileConnectionScope.Transaction).FirstOrDefault();
            }

            // Falls back to the localized default when no row was found or the stored value is
            // NULL. A stored empty string is returned unchanged.
            if (profileValue == null)
            {
                profileValue = Localization.Admin_RelatedTicketRules_StateString;
            }
            return profileValue;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Stores the id as text under stateId, the key that the dictionary constructor parses
            // back.
            response.AdditionalParameters["stateId"] = StateId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new RelatedTicketRulesSelectResponse(this);
            }
            return new RelatedTicketRulesSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // The checkbox column cannot be filtered and is centered. The three text columns match
            // the Name, RelationType and SqlCondition aliases of the query, and id is added as a
            // data column.
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            AddDbColumn(Localization.TicketsTemplate, ColumnIds.Name, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.LinkType, ColumnIds.RelationType, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Condition, ColumnIds.SqlCondition, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("id", true);
        }

        public override string DefaultSortExpression()
        {
            return "Name ASC";
        }

        public class RelatedTicketRulesSelectResponse : SelectCallbackResponse
        {
            public RelatedTicketRulesSelectResponse(RelatedTicketRulesGrid grid) : base(grid) { }

            public RelatedTicketRulesSelectResponse(CallbackModel model, RelatedTicketRulesGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // The inner join drops rules whose template has a non-null RemovedDate. The CASE
                // picks BeginName when InDirection is 1 and EndName for any other value, including
                // NULL; for example, InDirection 0 shows the relation type's EndName.
                this._query = @"
select RTR.id, TT.[Name], case RTR.InDirection when 1 then RT.BeginName else RT.EndName end as RelationType, RTR.SqlCondition
from RelatedTicketRule RTR
join TicketTemplate TT on TT.id = RTR.TicketTemplateId and TT.RemovedDate is null
join TicketRelationType RT on RT.id = RTR.TicketRelationTypeId
where RTR.TicketStateId = @StateId";
                // Both constructors take a RelatedTicketRulesGrid, so the grid handed to the base
                // is of the type this cast expects.
                _whereParameters.Add("StateId", ((RelatedTicketRulesGrid)_grid).StateId);
            }
        }
    }
}
