/*
 * Shows email signatures in a web grid: name, text and a type label, plus a hidden id and a
 * checkbox column. The grid declares its columns and loads its saved state in the constructor.
 * GetSelectCallbackResponse gives querying to PersonSignatureResponse. Its FormatQuery picks one
 * of two SQL queries by the current person's role. A person who is only a requester sees just
 * their own signatures, labelled personal. Anyone else also sees ownerless signatures, labelled
 * group, limited by help desk section rights. The type label comes from a localized resource and
 * is bound as a parameter, so it appears in the user's language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Grid.Callbacks;
using System.Data;
using Mimerex.WebApp.Models.Common;

namespace Mimerex.WebApp.Models
{
    public class PersonSignatureGrid : WebGrid
    {
        public const string PROFILE_NAME = "Console\\PersonSignatureList";

        public override bool CountTotalItems => true;

        public PersonSignatureGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            ShowViews = false;

            DeclareColumns();
            // Runs after DeclareColumns, so the columns are registered before the saved state is
            // applied.
            LoadState();
        }

        public PersonSignatureGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            ShowViews = false;

            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            // Falls back to the inline encoded state when the default profile has none: one
            // selected view with columns 0 to 2 visible at width 100 and unsorted.
            var initialState = LoadDefaultStateFromDefaultProfile()
                               ?? "#cpp:<State><GridCtrl TreeVisible=/q0/q TreeWidth=/q0/q AutoRefresh=/q0/q AutoRefreshPeriod=/q0/q FindFlags=/q0/q>" +
                                  "<View View=/qPodpisy/q ViewTemplateId=/q-1/q Filter=/q0/q Selected=/q1/q>" +
                                      "<Column ColumnId=/q0/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //>" +
                                      "<Column ColumnId=/q1/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //>" +
                                      "<Column ColumnId=/q2/q Visible=/q1/q Width=/q100/q SortOrder=/q-1/q //>" +
                                      "<Column ColumnId=/q-1/q Visible=/q0/q Width=/q0/q //><//View><//GridCtrl><//State>;";

            return (initialState);
        }

        public override void DeclareColumns()
        {
            AddColumn(Localization.Name, "sEmailSignature", SqlDbType.NVarChar, null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddColumn(Localization.EmailSignature, "mEmailSignatureText", SqlDbType.NVarChar, null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // emailType is not a table column. Both queries compute it from a bound label
            // parameter.
            AddColumn(Localization.EmailSignatureType, "emailType", SqlDbType.NVarChar, null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // The signature id is the row key; it is selected by both queries but not shown.
            AddDataColumn("iEmailSignatureId", true);

            AddCheckboxColumn();
        }

        public override string DefaultSortExpression()
        {
            return "sEmailSignature asc";
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Adds nothing to the base behaviour; every column uses the base view parameters.
            return base.CustomViewParameters(dbColumn, rowData);
        }
               
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model is null)
            {
                // Without a callback model the response is built from the grid alone.
                return new PersonSignatureResponse(this);
            }

            return new PersonSignatureResponse(model, this);
        }

    }

    public class PersonSignatureResponse : SelectCallbackResponse
    {
        public PersonSignatureResponse(PersonSignatureGrid grid) : base(grid)
        {
        }

        public PersonSignatureResponse(CallbackModel model, PersonSignatureGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            // Requesters only get the simple owner-filtered query; everyone else gets the
            // section-aware one.
            if (PersonPrincipal.CurrentPerson.IsOnlyRequester())
            {
                // Returns only signatures owned by the current person. The type column is filled
                // with the bound personal label for every row.
                _query = @"
select iEmailSignatureId,sEmailSignature,mEmailSignatureText,liEmailSignaturePersonId, @typePersonal emailType
from tEmailSignature
where liEmailSignaturePersonId = @currentUserId";

                _whereParameters.Add("currentUserId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                // The label is bound as a string parameter, so the localized text can never change
                // the SQL.
                _whereParameters.Add("typePersonal", Localization.Personal, DbType.String);
            }
            else
            {
                // Because AND binds tighter than OR, the section filter applies only to ownerless
                // signatures; the user's own signatures are returned whatever their sections. An
                // ownerless signature qualifies if it has no section link (the LEFT JOIN leaves
                // HdSectionId NULL), or if it links to a non-removed section where the user is
                // solver, main solver or manager, either directly or through a role. DISTINCT
                // merges the identical rows produced when one signature links to several permitted
                // sections. Example: two allowed section links give two joined rows and one
                // result.
                _query = @"
SELECT DISTINCT iEmailSignatureId,sEmailSignature,mEmailSignatureText,liEmailSignaturePersonId,
CASE WHEN liEmailSignaturePersonId IS NULL THEN @typeGroup ELSE @typePersonal END emailType
FROM tEmailSignature
LEFT JOIN EmailSignatureHdSection ON iEmailSignatureId = EmailSignatureId
WHERE liEmailSignaturePersonId = @currentUserId OR liEmailSignaturePersonId IS NULL
AND (HdSectionId IS NULL OR HdSectionId IN (
SELECT DISTINCT tbl.liHdSectionRightsHdSectionId FROM(
SELECT 
hdsr.liHdSectionRightsHdSectionId
            FROM tHdSectionRights AS hdsr
            INNER JOIN tHdSection hds ON hds.iHdSectionId=hdsr.liHdSectionRightsHdSectionId 
            WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsPersonId= @currentUserId
            AND (hdsr.Solver = 1 OR hdsr.MainSolver = 1 OR hdsr.Manager = 1)
            UNION ALL 
            SELECT 
hdsr.liHdSectionRightsHdSectionId
            FROM tHdSectionRights hdsr 
            INNER JOIN tHdSection hds ON hds.iHdSectionId = hdsr.liHdSectionRightsHdSectionId 
            INNER JOIN tRole ro ON ro.iRoleId = hdsr.liHdSectionRightsRoleId  
            LEFT JOIN tRole rr ON rr.iRoleId=hdsr.RequesterRoleId 
            WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsRoleId IN (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @currentUserId)
            AND (hdsr.Solver = 1 OR hdsr.MainSolver = 1 OR hdsr.Manager = 1)
) tbl))";

                _whereParameters.Add("currentUserId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                // The CASE picks this group label when the signature has no owner and the personal
                // label otherwise.
                _whereParameters.Add("typeGroup", Localization.GroupAdj, DbType.String);
                _whereParameters.Add("typePersonal", Localization.Personal, DbType.String);
            }
        }
    }
}
