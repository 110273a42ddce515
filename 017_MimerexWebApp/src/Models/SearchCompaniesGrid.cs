/*
 * Builds the company search grid. The search expression comes from a constructor argument or from
 * the callback's additionalData. OnInitialSelect sends it back to the client under the
 * "expression" key, so later callbacks can rebuild the grid with it. GetSelectCallbackResponse
 * picks the nested response's constructor by whether a callback model exists. That response binds
 * the expression as @Expression and joins accounts with the company search function's rows.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using System.Data;

using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Companies;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using Mimerex.Global;
using Mimerex.API;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Models
{
    public class SearchCompaniesGrid : CompaniesGrid
    {
        public const string PROFILE_NAME = "WebApp\\SearchCompaniesGrid";
        public override bool CountTotalItems => true;
        public string Expression { get; set; }
        public SearchCompaniesGrid() : base(ViewMode.mSearch, PROFILE_NAME) {
        }

        public SearchCompaniesGrid(Dictionary<string, string> additionalData) : base(additionalData, ViewMode.mSearch, PROFILE_NAME) {
            // A missing "expression" key yields an empty string instead of an exception. The
            // ticket search grid's dictionary constructor does not allow this.
            this.Expression = additionalData.ContainsKey("expression") ? additionalData["expression"] : "";
        }

        public SearchCompaniesGrid(string expression) : base(ViewMode.mSearch, PROFILE_NAME) {
            this.Expression = expression;
        }
        public override void OnInitialSelect(SelectCallbackResponse response) {
            // The dictionary constructor reads the expression back under this same key when the
            // client calls back.
            response.AdditionalParameters["expression"] = this.Expression;
        }
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model) {
            if (model == null) {
                return new SearchCompaniesSelectResponse(this);
            }
            return new SearchCompaniesSelectResponse(model, this);
        }
        public class SearchCompaniesSelectResponse : SelectCallbackResponse
        {
            public SearchCompaniesSelectResponse(SearchCompaniesGrid grid) : base(grid) {
            }

            public SearchCompaniesSelectResponse(CallbackModel model, SearchCompaniesGrid grid) : base(model, grid) {
            }
            protected override void FormatQuery() {
                // The Address columns come from the search function, and sIcon is an empty
                // placeholder column. The second condition lets every non-removed account through
                // for members of a role with behaviour 7 or 27; anyone else sees only their own
                // account. A person without an account gets the literal NULL, and A.iAccountId =
                // NULL matches no row.
                this._query =
$@"
SELECT A.*, '' AS sIcon, CS.[Address], CS.Address2
	{SelectCustomColumns()}
FROM tAccount A 
	INNER JOIN tAccountCust CACCOUNT ON A.iAccountId = CACCOUNT.liAccountId 
	INNER JOIN dbo.ftCompanySearch(@Expression,NULL) AS CS ON CS.AccountId = A.iAccountId
WHERE A.dRemoved IS NULL 
and ( 
    --uživatel ve skupině čtenáři kontaktů nebo správci kontaktů
	exists (select top 1 iRolePersonId from tRolePerson
				join tRole on liRolePersonRoleId = iRoleId and RoleBehaviorId in (7, 27)
				where liRolePersonPersonId = {PersonPrincipal.CurrentPersonId})
	or
	--pouze svoji organizaci
	(A.iAccountId = {PersonPrincipal.CurrentPerson.liAccountId?.ToString() ?? "NULL"} and A.dRemoved is null)
)";
                // The expression is bound as a parameter rather than spliced into the SQL text.
                // The cast relies on _grid being the SearchCompaniesGrid passed to the
                // constructor.
                this._whereParameters.Add("Expression", ((SearchCompaniesGrid)_grid).Expression, DbType.String);
            }
        }
    }
}
